/*
 * Tests the plugin's rules directly on its conversion methods. It covers the credential check,
 * schema validation, mapping integrator requests to Supernova types, and mapping raw or typed
 * municipal replies back to integrator types. As the other half of the same partial class, it
 * shares that fixture: the local service, its address and the loaded plugin. Plugin exposes the
 * loaded instance as the concrete class so its conversion methods can be called. Fixed XML
 * snippets supply reply bodies. The raw converters receive them as they are, with the placeholder
 * root r, while Supernova renames that root before deserializing into a typed reply.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Xunit;

namespace plugin_supernova_tangua.testes
{
    public partial class TestesPlugin
    {
        const string NS = "http://www.abrasf.org.br/nfse.xsd";
        /// <summary>
        /// A note numbered 7, issued on 2026-12-10 for RPS 00003, series A1, type 1.
        /// </summary>
        const string NOTA_PREFEITURA = "<r><Numero>7</Numero><CodigoVerificacao>AB12</CodigoVerificacao><DataEmissao>2026-12-10</DataEmissao>"
                                     + "<IdentificacaoRps><Numero>00003</Numero><Serie>A1</Serie><Tipo>1</Tipo></IdentificacaoRps></r>";
        /// <summary>
        /// An error list with code E9 and message "Falhou".
        /// </summary>
        const string ERRO_PREFEITURA = "<r><ListaMensagemRetorno><MensagemRetorno><Codigo>E9</Codigo><Mensagem>Falhou</Mensagem></MensagemRetorno></ListaMensagemRetorno></r>";
        /// <summary>
        /// Both the number and the Id of this note are "T7". Tests replace T7 with T8 to make a
        /// second note, and the converters turn these into "07" and "08".
        /// </summary>
        const string NFSE_SUPERNOVA = "<Nfse><InfNfse Id=\"T7\"><Numero>T7</Numero><CodigoVerificacao>AB12</CodigoVerificacao><DataEmissao>2026-12-10T10:00:00</DataEmissao><PrestadorServico/></InfNfse></Nfse>";

        plugins.plugin_supernova_tangua Plugin
        {
            // An invalid cast is thrown if the loader returns any other plugin class.
            get { return (plugins.plugin_supernova_tangua)plugin; }
        }

        static T Supernova<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml.Replace("<r>", "<" + typeof(T).Name + " xmlns=\"" + NS + "\">").Replace("</r>", "</" + typeof(T).Name + ">")));
        }

        [Fact]
        public void CredenciaisAusentesRespondemE99SemEnviar()
        {
            nfsetipos.BeltaroEnviarLoteRpsEnvio lote = Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps");
            // A blank user and a null password both count as missing credentials.
            lote.Credenciais.Usuario = " ";
            nfsetipos.BeltaroConsultarNfseEnvio faixa = Le<nfsetipos.BeltaroConsultarNfseEnvio>("ConsultarNfse");
            faixa.Credenciais.Senha = null;
            string respostaLote = null, respostaFaixa = null;

            // Port 1 on loopback is used as the address. The E99 replies are expected to be built
            // without reaching any service.
            plugin.BeltaroEnviarLoteRps(lote, "http://127.0.0.1:1/", null, ref respostaLote);
            plugin.BeltaroConsultarNfse(faixa, "http://127.0.0.1:1/", null, ref respostaFaixa);

            Assert.Equal(new[] { "E99", "Credenciais nao informadas" }, new[] { Valores(respostaLote, "Codigo").Single(), Valores(respostaLote, "Mensagem").Single() });
            // The error reply root has no namespace, so the text starts with the bare element.
            Assert.StartsWith("<EnviarLoteRpsResposta>", respostaLote);
            Assert.Equal("E99", Valores(respostaFaixa, "Codigo").Single());
            Assert.StartsWith("<ConsultarNfseResposta>", respostaFaixa);
        }

        [Fact]
        public void RecusasDoServicoViramListaMensagemRetorno()
        {
            // Queries run first, while nothing exists, to get not-found refusals. Each send is
            // then repeated to get duplicate-lot refusals. The order matters because the service
            // keeps its state for the whole test.
            string consultaLote = Executa("ConsultarLoteRps");
            string consultaRps = Executa("ConsultarNfseRps");
            string consultaFaixa = Executa("ConsultarNfse");
            Executa("EnviarLoteRps");
            Executa("EnviarLoteRpsSincrono");
            string loteRepetido = Executa("EnviarLoteRps");
            string sincronoRepetido = Executa("EnviarLoteRpsSincrono");

            // In lot replies, an error list comes with Situacao 3.
            Assert.Equal("3", Valores(consultaLote, "Situacao").Single());
            Assert.Equal(new[] { "E105", "Protocolo 1 nao encontrado" }, new[] { Valores(consultaLote, "Codigo").Single(), Valores(consultaLote, "Mensagem").Single() });
            Assert.Equal("E106", Valores(consultaRps, "Codigo").Single());
            // The missing RPS is identified in the message as number/series/type, here 1/A1/1.
            Assert.Contains("1/A1/1", Valores(consultaRps, "Mensagem").Single());
            Assert.Equal(new[] { "E107", "Nenhuma NFS-e emitida de 1 a 2" }, new[] { Valores(consultaFaixa, "Codigo").Single(), Valores(consultaFaixa, "Mensagem").Single() });
            Assert.Equal(new[] { "E102", "Lote 1 ja recebido" }, new[] { Valores(loteRepetido, "Codigo").Single(), Valores(loteRepetido, "Mensagem").Single() });
            Assert.Equal("3", Valores(sincronoRepetido, "Situacao").Single());
            // The synchronous sample is lot 2, so its repeat is refused for lot 2, not lot 1.
            Assert.Equal(new[] { "E102", "Lote 2 ja recebido" }, new[] { Valores(sincronoRepetido, "Codigo").Single(), Valores(sincronoRepetido, "Mensagem").Single() });
        }

        [Fact]
        public void MensagemForaDoSchemaLancaExcecao()
        {
            nfsetipos.BeltaroEnviarLoteRpsEnvio lote = Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps");
            // Clearing the second RPS's Discriminacao and the prestador's CpfCnpj choice puts both
            // requests outside the schema. Both calls must throw, and the messages must name the
            // Supernova schema file and the missing element.
            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.Servico.Discriminacao = null;
            nfsetipos.BeltaroConsultarLoteRpsEnvio consulta = Le<nfsetipos.BeltaroConsultarLoteRpsEnvio>("ConsultarLoteRps");
            consulta.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item = null;
            string resposta = null;

            Exception erroLote = Assert.ThrowsAny<Exception>(() => plugin.BeltaroEnviarLoteRps(lote, url, null, ref resposta));
            Exception erroConsulta = Assert.ThrowsAny<Exception>(() => plugin.BeltaroConsultarLoteRps(consulta, url, null, ref resposta));

            Assert.Contains("nfse_supernova_tangua.xsd", erroLote.Message);
            Assert.Contains("Discriminacao", erroLote.Message);
            Assert.Contains("CpfCnpj", erroConsulta.Message);
        }

        [Fact]
        public void ConverteEnviarLoteRpsEnvioAplicaRegrasDeTangua()
        {
            nfsetipos.BeltaroEnviarLoteRpsEnvio lote = Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps");
            // With the tomador's city set to 3305752, the second RPS is expected to have no
            // InscricaoMunicipal, while the first keeps 998877.
            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoMunicipio = 3305752;

            nfse_supernova.tcInfDeclaracaoPrestacaoServico[] homologacao = Plugin.ConverteEnviarLoteRpsEnvio(lote).LoteRps.ListaRps.Select(r => r.InfDeclaracaoPrestacaoServico).ToArray();
            // Ambiente "p" changes Producao from 2, seen in the first conversion, to 1.
            lote.Ambiente = "p";
            nfse_supernova.tcInfDeclaracaoPrestacaoServico producao = Plugin.ConverteEnviarLoteRpsEnvio(lote).LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;
            // Without an address, the tomador still converts, with a null Endereco and its CPF
            // kept.
            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.Tomador.Endereco = null;
            nfse_supernova.tcDadosTomador semEndereco = Plugin.ConverteEnviarLoteRpsEnvio(lote).LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.Tomador;

            Assert.Equal("00001", homologacao[0].Rps.IdentificacaoRps.Numero);
            // The CNAE goes out as the seven-character string "0620150", keeping the leading zero.
            // The integrator side holds it as the number 620150.
            Assert.Equal("0620150", homologacao[0].Servico.CodigoCnae);
            Assert.Equal(2, homologacao[0].Producao);
            Assert.Equal(1, producao.Producao);
            Assert.Equal("998877", homologacao[0].Tomador.IdentificacaoTomador.InscricaoMunicipal);
            Assert.Null(homologacao[1].Tomador.IdentificacaoTomador.InscricaoMunicipal);
            // The first RPS from the sample file must not have ResponsavelRetencao marked as
            // specified after conversion.
            Assert.False(homologacao[0].Servico.ResponsavelRetencaoSpecified);
            Assert.Null(semEndereco.Endereco);
            Assert.Equal("12345678909", semEndereco.IdentificacaoTomador.CpfCnpj.Item);
            // The prestador's FraseSecreta and Senha must equal the pair the local service was
            // started with.
            Assert.Equal(new[] { "frase-secreta", "senha123" }, new[] { producao.Prestador.FraseSecreta, producao.Prestador.Senha });
        }

        [Fact]
        public void LogOcultaCredenciais()
        {
            // The logged request must show both credentials masked as *** and must not contain
            // either real value anywhere.
            string log = Log(() => Executa("ConsultarNfseRps"));

            Assert.Contains("<Senha>***</Senha>", log);
            Assert.Contains("<FraseSecreta>***</FraseSecreta>", log);
            Assert.DoesNotContain("senha123", log);
            Assert.DoesNotContain("frase-secreta", log);
        }

        [Fact]
        public void MontaCompNfseComESemAnoNoNumero()
        {
            // Only the test CNPJ gets the emission year in front of the note number. Year 2026 and
            // note 7 give "20267", while any other CNPJ keeps "7".
            string comAno = plugins.plugin_supernova_tangua.MontaCompNfse(NOTA_PREFEITURA, CNPJ);
            string semAno = plugins.plugin_supernova_tangua.MontaCompNfse(NOTA_PREFEITURA, "99888777000166");

            Assert.Equal(new[] { "20267", "00003" }, Valores(comAno, "Numero"));
            Assert.Equal(new[] { "7", "00003" }, Valores(semAno, "Numero"));
            Assert.Equal(new[] { "A1", "1" }, new[] { Valores(semAno, "Serie").Single(), Valores(semAno, "Tipo").Single() });
            // The date-only emission 2026-12-10 becomes midnight of that day.
            Assert.Equal("2026-12-10T00:00:00", Valores(semAno, "DataEmissao").First());
        }

        [Fact]
        public void ConverteRespostasBrutasDaPrefeitura()
        {
            nfsetipos.BeltaroConsultarLoteRpsEnvio lote = Le<nfsetipos.BeltaroConsultarLoteRpsEnvio>("ConsultarLoteRps");
            nfsetipos.BeltaroConsultarNfseEnvio faixa = Le<nfsetipos.BeltaroConsultarNfseEnvio>("ConsultarNfse");

            // The raw converters take the reply text together with the original request. A note
            // becomes Situacao 4 with the year-prefixed number. An error list becomes Situacao 3
            // carrying the service's own code and message.
            string loteNota = Plugin.ConverteConsultarLoteRpsRespostaOrig(NOTA_PREFEITURA, lote);
            string loteErro = Plugin.ConverteConsultarLoteRpsRespostaOrig(ERRO_PREFEITURA, lote);
            string faixaNota = Plugin.ConverteConsultarNfseFaixaRespostaOrig(NOTA_PREFEITURA, faixa);
            string faixaErro = Plugin.ConverteConsultarNfseFaixaRespostaOrig(ERRO_PREFEITURA, faixa);

            Assert.Equal("4", Valores(loteNota, "Situacao").Single());
            Assert.Equal(new[] { "20267", "00003" }, Valores(loteNota, "Numero"));
            Assert.Equal(new[] { "3", "E9", "Falhou" }, new[] { Valores(loteErro, "Situacao").Single(), Valores(loteErro, "Codigo").Single(), Valores(loteErro, "Mensagem").Single() });
            Assert.Equal(new[] { "20267", "00003" }, Valores(faixaNota, "Numero"));
            Assert.Equal(new[] { "E9", "Falhou" }, new[] { Valores(faixaErro, "Codigo").Single(), Valores(faixaErro, "Mensagem").Single() });
        }

        [Fact]
        public void ConverteRespostasTipadasDaSupernova()
        {
            // Typed Supernova replies are converted back to integrator types. Note numbers T7 and
            // T8 come out as "07" and "08", and the faixa converter maps the Id in the same way.
            nfsetipos.ConsultarLoteRpsResposta lote = Plugin.ConverteConsultarLoteRpsResposta(Supernova<nfse_supernova.ConsultarLoteRpsResposta>("<r><Situacao>4</Situacao><ListaNfse><CompNfse>" + NFSE_SUPERNOVA + "</CompNfse><CompNfse>" + NFSE_SUPERNOVA.Replace("T7", "T8") + "</CompNfse></ListaNfse></r>"));
            nfsetipos.ConsultarNfseRpsResposta rps = Plugin.ConverteConsultarNfseRpsResposta(Supernova<nfse_supernova.ConsultarNfseRpsResposta>("<r><CompNfse>" + NFSE_SUPERNOVA + "</CompNfse></r>"));
            nfsetipos.ConsultarNfseFaixaResposta faixa = Plugin.ConverteConsultarNfseResposta(Supernova<nfse_supernova.ConsultarNfseFaixaResposta>("<r><ListaNfse><CompNfse>" + NFSE_SUPERNOVA + "</CompNfse><CompNfse>" + NFSE_SUPERNOVA.Replace("T7", "T8") + "</CompNfse></ListaNfse></r>"));
            // A Codigo of "E99 Falhou" with an empty Mensagem is expected to give the Mensagem
            // "Falhou". The text after the code is moved into the message.
            nfsetipos.ConsultarNfseRpsResposta erro = Plugin.ConverteConsultarNfseRpsResposta(Supernova<nfse_supernova.ConsultarNfseRpsResposta>("<r><ListaMensagemRetorno><MensagemRetorno><Codigo>E99 Falhou</Codigo><Mensagem></Mensagem></MensagemRetorno></ListaMensagemRetorno></r>"));
            nfsetipos.CancelarNfseResposta cancelamento = Plugin.ConverteCancelarNfseResposta(Supernova<nfse_supernova.CancelarNfseResposta>("<r><RetCancelamento><NfseCancelamento versao=\"2.01\"><Confirmacao><Pedido><InfPedidoCancelamento Id=\"c1\"><IdentificacaoNfse><Numero>T7</Numero>"
                + "<CpfCnpj><Cnpj>" + CNPJ + "</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal><CodigoMunicipio>3305752</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>1</CodigoCancelamento></InfPedidoCancelamento></Pedido>"
                + "<DataHora>2026-12-10T11:00:00</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></r>"));

            Assert.Equal(4, lote.Situacao);
            Assert.Equal(new[] { "07", "08" }, ((nfsetipos.ConsultarLoteRpsRespostaListaNfse)lote.Item).CompNfse.Select(c => c.Nfse.InfNfse.Numero));
            Assert.Equal("AB12", ((nfsetipos.tcCompNfse)rps.Item).Nfse.InfNfse.CodigoVerificacao);
            Assert.Equal(new[] { "07", "08" }, ((nfsetipos.ConsultarNfseFaixaRespostaListaNfse)faixa.Item).CompNfse.Select(c => c.Nfse.InfNfse.Id));
            Assert.Equal("Falhou", ((nfsetipos.ListaMensagemRetorno)erro.Item).MensagemRetorno[0].Mensagem);
            nfsetipos.tcConfirmacaoCancelamento confirmacao = ((nfsetipos.RetCancelamento)cancelamento.Item).NfseCancelamento[0].Confirmacao;
            // In the cancellation confirmation, T7 becomes "7", without the zero padding used in
            // the note lists. The Id and CNPJ pass through unchanged.
            Assert.Equal(new[] { "7", CNPJ, "c1" }, new[] { confirmacao.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero, confirmacao.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, confirmacao.Pedido.InfPedidoCancelamento.Id });
            Assert.Equal(new DateTime(2026, 12, 10, 11, 0, 0), confirmacao.DataHora);
        }

        [Fact]
        public void ConverteCancelarNfseEnvioParaSupernova()
        {
            // In the converted cancellation request, the Id is "cancelamento:" plus the note
            // number. CodigoCancelamentoSpecified must be true, or XmlSerializer leaves the code
            // out.
            nfse_supernova.tcInfPedidoCancelamento pedido = Plugin.ConverteCancelarNfseEnvio(Le<nfsetipos.BeltaroCancelarNfseEnvio>("CancelarNfse")).Pedido.InfPedidoCancelamento;

            Assert.Equal(new[] { "cancelamento:1", "1", CNPJ, "12345" }, new[] { pedido.Id, pedido.IdentificacaoNfse.Numero, pedido.IdentificacaoNfse.CpfCnpj.Item, pedido.IdentificacaoNfse.InscricaoMunicipal });
            Assert.Equal(3305752, pedido.IdentificacaoNfse.CodigoMunicipio);
            Assert.True(pedido.CodigoCancelamentoSpecified);
            Assert.Equal(1, pedido.CodigoCancelamento);
        }

        [Fact]
        public void EnviarLoteRpsSincronoConverteNotaInteira()
        {
            nfsetipos.BeltaroEnviarLoteRpsEnvio lote = Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>("EnviarLoteRpsSincrono");
            // The Specified flag is set too, because XmlSerializer omits ResponsavelRetencao
            // without it and the round trip could not be checked.
            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.ResponsavelRetencao = 1;
            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.ResponsavelRetencaoSpecified = true;
            string resposta = null;
            plugin.BeltaroEnviarLoteRpsSincrono(lote, url, null, 1, 0, ref resposta);
            // Even for the synchronous send, the reply deserializes as a ConsultarLoteRpsResposta
            // whose Item is the note list.
            nfsetipos.tcInfNfse nota = ((nfsetipos.ConsultarLoteRpsRespostaListaNfse)((nfsetipos.ConsultarLoteRpsResposta)new XmlSerializer(typeof(nfsetipos.ConsultarLoteRpsResposta))
                .Deserialize(new StringReader(resposta))).Item).CompNfse[0].Nfse.InfNfse;
            nfsetipos.tcInfDeclaracaoPrestacaoServico declaracao = nota.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;

            // The numbers check out: 300.00 at 5% gives 15.00 ISS, and 293.50 is 300.00 minus the
            // 6.50 PIS.
            Assert.Equal(new[] { 300.00m, 5.00m, 15.00m, 293.50m }, new[] { nota.ValoresNfse.BaseCalculo, nota.ValoresNfse.Aliquota, nota.ValoresNfse.ValorIss, nota.ValoresNfse.ValorLiquidoNfse });
            Assert.Equal(3305752, nota.OrgaoGerador.CodigoMunicipio);
            Assert.Equal("RJ", nota.EnderecoPrestadorServico.Uf);
            // ValorPisSpecified must be true for the 6.50 to survive serialization.
            Assert.Equal(new[] { 300.00m, 6.50m, 15.00m }, new[] { declaracao.Servico.Valores.ValorServicos, declaracao.Servico.Valores.ValorPis, declaracao.Servico.Valores.ValorIss });
            Assert.True(declaracao.Servico.Valores.ValorPisSpecified);
            Assert.Equal(620150, declaracao.Servico.CodigoCnae);
            Assert.True(declaracao.Servico.ResponsavelRetencaoSpecified);
            Assert.Equal(1, declaracao.Servico.ResponsavelRetencao);
            Assert.Equal("Suporte tecnico mensal", declaracao.Servico.Discriminacao);
            Assert.Equal(CNPJ, declaracao.Prestador.CpfCnpj.Item);
            Assert.Equal(new[] { "12345678909", "Maria da Silva", "24440000" }, new[] { declaracao.Tomador.IdentificacaoTomador.CpfCnpj.Item, declaracao.Tomador.RazaoSocial, declaracao.Tomador.Endereco.Cep });
            // The 11-digit document is tagged as Cpf in the CpfCnpj choice.
            Assert.Equal(nfsetipos.ItemChoiceType.Cpf, declaracao.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName);
            Assert.Equal(new DateTime(2026, 12, 10), declaracao.Competencia);
        }
    }
}
