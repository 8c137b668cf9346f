/*
 * Maps the IssDigital NFS-e request and response messages, all in the ABRASF nfse namespace, to
 * classes that XmlSerializer writes and reads. A request is built by filling nested tc objects: a
 * batch carries an array of declarations, each holding the RPS identity, service values, provider,
 * taker and intermediary, while the query and cancel roots reuse the provider and identity types.
 * Each response root puts its alternatives, such as issued notes or a ListaMensagemRetorno error
 * list, into one object field whose runtime type tells which element arrived. Optional value
 * fields pair with an XmlIgnore Specified flag that decides whether the element is written.
 */
using System;
using System.Xml.Serialization;

// Classes do schema da Supernova (IssDigital, ABRASF 2.01 com campos proprios), no formato gerado pelo xsd.exe
namespace nfse_supernova
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class EnviarLoteRpsEnvio
    {
        /// <summary>
        /// Root of the batch request; within each class the serializer emits child elements in
        /// field declaration order, so reordering fields changes the XML element order.
        /// </summary>
        public tcLoteRps LoteRps;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcLoteRps
    {
        /// <summary>
        /// Kept as a string so the batch number text, leading zeros included, passes through
        /// unconverted.
        /// </summary>
        [XmlElement(DataType = "nonNegativeInteger")]
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// An int with no Specified flag, so it is always written, as 0 when unset.
        /// </summary>
        public int QuantidadeRps;
        /// <summary>
        /// Serialized as a ListaRps wrapper with one Rps element per array entry.
        /// </summary>
        [XmlArrayItem("Rps", IsNullable = false)]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
        /// <summary>
        /// Written as an attribute; an Id like this is what AssinadorXml.AssinaXML reads through
        /// its atributoId argument to point the signature reference at this element.
        /// </summary>
        [XmlAttribute]
        public string Id;
        [XmlAttribute(DataType = "token")]
        public string versao;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcCpfCnpj
    {
        /// <summary>
        /// One string written under a Cnpj or a Cpf element, chosen by ItemElementName: Item with
        /// ItemElementName = Cpf produces a Cpf element. Cnpj is the enum's first member, so an
        /// unset choice writes Cnpj.
        /// </summary>
        [XmlElement("Cnpj", typeof(string))]
        [XmlElement("Cpf", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        /// <summary>
        /// Not serialized itself; on reading, the serializer sets it to whichever element name was
        /// found.
        /// </summary>
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    /// <summary>
    /// Member names must match the element names given on tcCpfCnpj.Item; IncludeInSchema = false
    /// keeps the enum out of exported schemas.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        Cnpj,
        Cpf,
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        /// <summary>
        /// DataType date writes only the calendar part as yyyy-MM-dd; any time of day is dropped.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        public tcDadosIntermediario Intermediario;
        /// <summary>
        /// Written only when RegimeEspecialTributacaoSpecified is true; the other sbyte codes in
        /// this class have no flag and are always written, 0 when unset.
        /// </summary>
        public sbyte RegimeEspecialTributacao;
        [XmlIgnore]
        public bool RegimeEspecialTributacaoSpecified;
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivoFiscal;
        public sbyte Producao;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        [XmlElement(DataType = "date")]
        public DateTime DataEmissao;
        public sbyte Status;
        /// <summary>
        /// Left null, no RpsSubstituido element is written.
        /// </summary>
        public tcIdentificacaoRps RpsSubstituido;
        [XmlAttribute]
        public string Id;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoRps
    {
        [XmlElement(DataType = "nonNegativeInteger")]
        public string Numero;
        public string Serie;
        /// <summary>
        /// Always written; an unset Tipo goes out as 0.
        /// </summary>
        public sbyte Tipo;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        /// <summary>
        /// Written only when ResponsavelRetencaoSpecified is true, while IssRetido is always
        /// written.
        /// </summary>
        public sbyte ResponsavelRetencao;
        [XmlIgnore]
        public bool ResponsavelRetencaoSpecified;
        public string ItemListaServico;
        public string CodigoCnae;
        /// <summary>
        /// The serializer honours the Specified pattern on this string too: CodigoCnae is left out
        /// unless the flag is true, even when the string is filled.
        /// </summary>
        [XmlIgnore]
        public bool CodigoCnaeSpecified;
        public string CodigoTributacaoMunicipio;
        public string Discriminacao;
        /// <summary>
        /// Always written, unlike MunicipioIncidencia, which depends on
        /// MunicipioIncidenciaSpecified.
        /// </summary>
        public int CodigoMunicipio;
        /// <summary>
        /// A string here, omitted only when null, whereas tcEndereco.CodigoPais is an int gated by
        /// its Specified flag.
        /// </summary>
        public string CodigoPais;
        public sbyte ExigibilidadeISS;
        public int MunicipioIncidencia;
        [XmlIgnore]
        public bool MunicipioIncidenciaSpecified;
        public string NumeroProcesso;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcValoresDeclaracaoServico
    {
        /// <summary>
        /// ValorServicos is the only amount here without a Specified flag; every other amount is
        /// written only when its own flag is set, so filling ValorIss without ValorIssSpecified =
        /// true leaves it out of the XML.
        /// </summary>
        public decimal ValorServicos;
        public decimal ValorDeducoes;
        [XmlIgnore]
        public bool ValorDeducoesSpecified;
        public decimal ValorPis;
        [XmlIgnore]
        public bool ValorPisSpecified;
        public decimal ValorCofins;
        [XmlIgnore]
        public bool ValorCofinsSpecified;
        public decimal ValorInss;
        [XmlIgnore]
        public bool ValorInssSpecified;
        public decimal ValorIr;
        [XmlIgnore]
        public bool ValorIrSpecified;
        public decimal ValorCsll;
        [XmlIgnore]
        public bool ValorCsllSpecified;
        public decimal OutrasRetencoes;
        [XmlIgnore]
        public bool OutrasRetencoesSpecified;
        public decimal ValorIss;
        [XmlIgnore]
        public bool ValorIssSpecified;
        public decimal Aliquota;
        [XmlIgnore]
        public bool AliquotaSpecified;
        public decimal DescontoIncondicionado;
        [XmlIgnore]
        public bool DescontoIncondicionadoSpecified;
        public decimal DescontoCondicionado;
        [XmlIgnore]
        public bool DescontoCondicionadoSpecified;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoPrestador
    {
        /// <summary>
        /// Reused as the provider block of the lot, RPS and range query requests; null string
        /// members are left out of the XML.
        /// </summary>
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public string Senha;
        public string FraseSecreta;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosTomador
    {
        /// <summary>
        /// Any of the taker's blocks can be left null to omit that element.
        /// </summary>
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        /// <summary>
        /// CodigoMunicipio and CodigoPais are written only with their Specified flags set; a code
        /// filled without its flag is silently missing.
        /// </summary>
        public int CodigoMunicipio;
        [XmlIgnore]
        public bool CodigoMunicipioSpecified;
        public string Uf;
        public int CodigoPais;
        [XmlIgnore]
        public bool CodigoPaisSpecified;
        public string Cep;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcContato
    {
        public string Telefone;
        public string Email;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosIntermediario
    {
        public tcCpfCnpj CpfCnpj;
        public string RazaoSocial;
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class EnviarLoteRpsResposta
    {
        /// <summary>
        /// Several of these elements may arrive in sequence; the meaning of Items[i] comes from
        /// ItemsElementName[i], which matters because NumeroLote and Protocolo both arrive as
        /// strings. A reply with NumeroLote, DataRecebimento and Protocolo yields three Items
        /// paired with those three names in the same order.
        /// </summary>
        [XmlElement("DataRecebimento", typeof(DateTime))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("NumeroLote", typeof(string), DataType = "nonNegativeInteger")]
        [XmlElement("Protocolo", typeof(string))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items;
        /// <summary>
        /// Filled in step with Items when reading; when building a reply by hand, keep both arrays
        /// the same length, paired by index.
        /// </summary>
        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType3[] ItemsElementName;
    }

    /// <summary>
    /// Member names must match the element names declared on EnviarLoteRpsResposta.Items.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
    public enum ItemsChoiceType3
    {
        DataRecebimento,
        ListaMensagemRetorno,
        NumeroLote,
        Protocolo,
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ListaMensagemRetorno
    {
        /// <summary>
        /// Each MensagemRetorno element becomes one array entry, in document order.
        /// </summary>
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcMensagemRetorno
    {
        public string Codigo;
        public string Mensagem;
        public string Correcao;
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ListaMensagemRetornoLote
    {
        /// <summary>
        /// Same shape as ListaMensagemRetorno, but each message also carries the identity of the
        /// RPS it concerns.
        /// </summary>
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetornoLote[] MensagemRetorno;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcMensagemRetornoLote
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public string Codigo;
        public string Mensagem;
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class EnviarLoteRpsSincronoResposta
    {
        /// <summary>
        /// Receives one of three alternatives; test the runtime type of Item (ListaMensagemRetorno,
        /// ListaMensagemRetornoLote or EnviarLoteRpsSincronoRespostaListaNfse) to tell errors from
        /// issued notes.
        /// </summary>
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("ListaMensagemRetornoLote", typeof(ListaMensagemRetornoLote))]
        [XmlElement("ListaNfse", typeof(EnviarLoteRpsSincronoRespostaListaNfse))]
        public object Item;
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class EnviarLoteRpsSincronoRespostaListaNfse
    {
        /// <summary>
        /// Holds a single CompNfse, whereas the lot and range query lists keep an array with one
        /// entry per CompNfse element.
        /// </summary>
        public tcCompNfse CompNfse;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcCompNfse
    {
        public tcNfse Nfse;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcNfse
    {
        public tcInfNfse InfNfse;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfNfse
    {
        public string Numero;
        public string CodigoVerificacao;
        /// <summary>
        /// No DataType, so this is a full xs:dateTime including time, unlike the date-only fields
        /// of the declaration.
        /// </summary>
        public DateTime DataEmissao;
        public tcValoresNfse ValoresNfse;
        public decimal ValorCredito;
        [XmlIgnore]
        public bool ValorCreditoSpecified;
        public tcDadosPrestador PrestadorServico;
        public tcIdentificacaoOrgaoGerador OrgaoGerador;
        /// <summary>
        /// The issued note carries back the declaration, using the same classes as the request.
        /// </summary>
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
        [XmlAttribute]
        public string Id;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcValoresNfse
    {
        public decimal BaseCalculo;
        [XmlIgnore]
        public bool BaseCalculoSpecified;
        public decimal Aliquota;
        [XmlIgnore]
        public bool AliquotaSpecified;
        public decimal ValorIss;
        [XmlIgnore]
        public bool ValorIssSpecified;
        /// <summary>
        /// Always present, while BaseCalculo, Aliquota and ValorIss depend on their Specified
        /// flags.
        /// </summary>
        public decimal ValorLiquidoNfse;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosPrestador
    {
        public tcEndereco Endereco;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoOrgaoGerador
    {
        public int CodigoMunicipio;
        public string Uf;
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarLoteRpsResposta
    {
        /// <summary>
        /// An sbyte with no flag: if the element is absent it simply stays 0.
        /// </summary>
        public sbyte Situacao;
        /// <summary>
        /// As in the synchronous reply, the runtime type of Item distinguishes the two error lists
        /// from the note list.
        /// </summary>
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("ListaMensagemRetornoLote", typeof(ListaMensagemRetornoLote))]
        [XmlElement("ListaNfse", typeof(ConsultarLoteRpsRespostaListaNfse))]
        public object Item;
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class ConsultarLoteRpsRespostaListaNfse
    {
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse;
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseRpsResposta
    {
        /// <summary>
        /// Either the note itself as tcCompNfse or a ListaMensagemRetorno; check the type before
        /// casting.
        /// </summary>
        [XmlElement("CompNfse", typeof(tcCompNfse))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
        /// <summary>
        /// Page number kept as text, like the range bounds below.
        /// </summary>
        [XmlElement(DataType = "nonNegativeInteger")]
        public string Pagina;
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class ConsultarNfseFaixaEnvioFaixa
    {
        [XmlElement(DataType = "nonNegativeInteger")]
        public string NumeroNfseInicial;
        [XmlElement(DataType = "nonNegativeInteger")]
        public string NumeroNfseFinal;
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseFaixaResposta
    {
        /// <summary>
        /// Either an error list or a ConsultarNfseFaixaRespostaListaNfse holding the notes of the
        /// requested range.
        /// </summary>
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("ListaNfse", typeof(ConsultarNfseFaixaRespostaListaNfse))]
        public object Item;
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class ConsultarNfseFaixaRespostaListaNfse
    {
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse;
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
        /// <summary>
        /// Written only when CodigoCancelamentoSpecified is true.
        /// </summary>
        public sbyte CodigoCancelamento;
        [XmlIgnore]
        public bool CodigoCancelamentoSpecified;
        /// <summary>
        /// Attribute that a signature reference can point at, as with the batch and RPS Ids.
        /// </summary>
        [XmlAttribute]
        public string Id;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// Always written; 0 when unset.
        /// </summary>
        public int CodigoMunicipio;
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class CancelarNfseResposta
    {
        /// <summary>
        /// Either the RetCancelamento confirmation or a ListaMensagemRetorno.
        /// </summary>
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("RetCancelamento", typeof(tcRetCancelamento))]
        public object Item;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcRetCancelamento
    {
        /// <summary>
        /// One entry per NfseCancelamento element, in document order.
        /// </summary>
        [XmlElement("NfseCancelamento")]
        public tcCancelamentoNfse[] NfseCancelamento;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcCancelamentoNfse
    {
        public tcConfirmacaoCancelamento Confirmacao;
        [XmlAttribute(DataType = "token")]
        public string versao;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcConfirmacaoCancelamento
    {
        public tcPedidoCancelamento Pedido;
        /// <summary>
        /// Full xs:dateTime of the cancellation, with time of day.
        /// </summary>
        public DateTime DataHora;
    }
}
