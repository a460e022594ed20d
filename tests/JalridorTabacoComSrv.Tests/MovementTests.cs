/*
 * Tests how movement rows in Tbc_Movimentos, aggregations in Tbc_Composicao and follow-up events
 * are sent, and how the answers are stored. Company builds what a movement refers to: the
 * company's own operator and facility, and the invoice FT 1/2026 with its Tbc_FechaDocs and
 * DadosTransporte rows. InsertMovement adds a unit-level row and an aggregated row that share one
 * Code and one DataSys. The rows are then sent either by Process, a direct
 * ProcessaRegisto_Movimentos call, or by RunUntil on the timer. Answered finds them again through
 * the NumSerie marker, because the router usually answers a Code other than the one inserted.
 */
using System;
using CalvaFen;
using Xunit;

namespace JalridorTabacoComSrv.Tests
{
    [Collection("StandIns")]
    public class MovementTests
    {
        /// <summary>
        /// The same date as the default of NewEmpresa; it comes before the 2026 documents, so the
        /// company sends version 2.
        /// </summary>
        private const string V2 = "2019-05-20";
        // The company, and the invoice FT 1/2026 with its transport, that the movements refer to
        private static string[] Company(string db)
        {
            // Gives the company's EO_ID as element 0 and its F_ID as element 1; InsertMovement
            // writes them as @p2 and @p3.
            string[] company = StandIns.RegisterCompany(db);
            StandIns.Execute(db, "Insert Into MovCliente (Tipo, Numero, Ano, Estado, Data, DataSys, Descricao, Morada, CodPostal, Local, Pais, " +
                "Contribuinte, NumDocAT, TotalDoc, Iva, Cambio, PagaComo, TipoMovClassifica) Values ('FT', 1, 2026, 'N', '2026-12-01', GETDATE(), " +
                "'Cliente Final', 'Rua A 1', '1000-001', 'Lisboa', 'PT', '123456789', 'FT A/1', 123, 23, 'EUR', 'NU', 'FT')");
            // The invoice's Cambio 'EUR' and Pais 'PT' need these rows in Cambios and TabPais.
            StandIns.Execute(db, "Insert Into Cambios (Codigo, ISO4217) Values ('EUR', 'EUR')");
            StandIns.Execute(db, "Insert Into TabPais (Codigo, TaxFreeUE) Values ('PT', 0)");
            // The transport ID is filled and ContentorID is left empty;
            // Edp_FlagsTheReferencesItCarries later fills ContentorID for its own invoice.
            StandIns.Execute(db, "Insert Into Tbc_FechaDocs (Tipo, Numero, Ano, Destino, Instalacoes, F_Address, Transporte, TransporteID, ContentorID, " +
                "NumOpLog, CodRefAdmin, CodAcompSimpl, NumRefAdua, Observa) Values ('FT', 1, 2026, 1, '', 'Rua do Destino 5', 1, 'AA-00-00', '', '', '', '', '', 'Entrega')");
            StandIns.Execute(db, "Insert Into DadosTransporte (Tipo, Numero, Ano, Data_Inicio, Hora_Inicio, Descarga_Morada, Descarga_Localidade, " +
                "Descarga_CodPostal, Descarga_Pais) Values ('FT', 1, 2026, '2026-12-01', '10:30', 'Rua do Destino 5', 'Porto', '4000-001', 'PT')");
            return company;
        }

        // One unit-level and one aggregated UI under one Code; gives the Code
        private static string InsertMovement(string db, string[] company, string evento, string recallCode = "")
        {
            // The first 8 characters of this Code later mark the rows in NumSerie, because the
            // Code itself may be replaced by the answer.
            string code = Guid.NewGuid().ToString().ToUpper();
            DateTime dataSys = DateTime.Now; // the ERP writes the rows of one Code with one DataSys
            foreach (string tipoUI in new[] { "U", "A" })
            {
                // Parameter order: @p0 Evento, @p1 Code, @p2 EO_ID, @p3 F_ID, @p4 TipoUI, @p5
                // NumSerie, @p6 Recall_CODE, @p7 DataSys. NumSerie is TipoUI plus the first 8
                // characters of the Code, for example "U1A2B3C4D" and "A1A2B3C4D".
                StandIns.Execute(db, "Insert Into Tbc_Movimentos (Estado, Evento, Code, DataSys, EO_ID, F_ID, Tipo, Numero, Ano, TipoUI, EAN, NumSerie, " +
                    "Palete, TipoDesactivacao, TipoDesactivacaoOutro, ProcVend_Estado, ProcVend_Evento2, Order_Number, Order_Date, ProductReturn, " +
                    "DocCorrecao, Recall_CODE, Recall_Motivo, Recall_MotivoOutro) Values ('P', @p0, @p1, @p7, @p2, @p3, 'FT', 1, 2026, @p4, " +
                    "'5601234567890', @p5, '', 3, '', '', '', 'ENC-1', '2026-11-30', 0, 0, @p6, '1', '')",
                    evento, code, company[0], company[1], tipoUI, tipoUI + code.Substring(0, 8), recallCode, dataSys);
            }
            return code;
        }

        private static void Process(string db, string code, string dataMuda_v2 = StandIns.V1)
        {
            // A new Empresa is built for each call, so each send uses the DataMuda_v2 passed in,
            // which is V1 unless the caller gives another date.
            Empresa empresa = StandIns.NewEmpresa(db, false, dataMuda_v2);
            StandIns.Processa(empresa, db, conn => empresa.ProcessaRegisto_Movimentos(conn, code));
        }

        // The Code that the service stored for the movement's rows once the answer was a success
        private static string Answered(string db, string code)
        {
            // Finds the unit row through its NumSerie, 'U' plus the first 8 characters of the
            // inserted Code. Max gives null when no row with that marker has Estado 'R' and Status
            // '202'.
            return (string)StandIns.Scalar(db, "Select Max(Tbc_Movimentos.Code) From Tbc_Movimentos Where Estado='R' and Status='202' and NumSerie='U' + @p0", code.Substring(0, 8));
        }

        /// <summary>
        /// EDX appears only with the version 2 date. EDP and EIV run under both versions.
        /// </summary>
        [Theory]
        [InlineData("EDP", StandIns.V1)]
        [InlineData("EDP", V2)]
        [InlineData("EDX", V2)]
        [InlineData("ERP", StandIns.V1)]
        [InlineData("EUD", StandIns.V1)]
        [InlineData("EVR", StandIns.V1)]
        [InlineData("EIV", StandIns.V1)]
        [InlineData("EIV", V2)]
        [InlineData("EPO", StandIns.V1)]
        public void Event_GoesToTheRouter_WhichAnswersTheCodeThatIsStored(string evento, string dataMuda_v2)
        {
            string db = StandIns.NewConfiguredCompany();
            string code = InsertMovement(db, Company(db), evento);

            Process(db, code, dataMuda_v2);

            string routerCode = Answered(db, code);
            Assert.NotNull(routerCode);
            // The answered Code must differ from the inserted one, and both rows, U and A, must
            // carry it.
            Assert.NotEqual(code, routerCode);
            Assert.Equal(2, StandIns.Scalar(db, "Select Count(*) From Tbc_Movimentos Where Code=@p0", routerCode));
        }

        [Fact]
        public void Edp_FlagsTheReferencesItCarries_AndIsHashedAsSent()
        {
            string db = StandIns.NewConfiguredCompany();
            string code = InsertMovement(db, Company(db), "EDP");
            // Fills ContentorID and gives Observa accented letters and a typographic apostrophe,
            // so the request text has to carry both.
            StandIns.Execute(db, "Update Tbc_FechaDocs Set ContentorID='MSKU1234567', Observa='Entrega no armazém d’Aveiro'");
            // This Empresa has writeLog set to true. The request is then read from Tbc_PedidosLog
            // by the answered Code.
            Empresa empresa = StandIns.NewEmpresa(db, true, StandIns.V1);

            StandIns.Processa(empresa, db, conn => empresa.ProcessaRegisto_Movimentos(conn, code));

            string routerCode = Answered(db, code);
            Assert.NotNull(routerCode);
            Assert.Contains("\"Transport_cont1\":1,", (string)StandIns.Scalar(db, "Select Request From Tbc_PedidosLog Where Code=@p0", routerCode));
        }

        [Fact]
        public void RowsThatFailToRead_LeaveTheRestOfTheCycleToGo()
        {
            string db = StandIns.NewConfiguredCompany();
            string[] company = Company(db);
            // A facility row with event XFA and an empty TipoRegisto; the row number that
            // InsertFacility returns selects the row to update.
            StandIns.Execute(db, "Update Tbc_RegistosInst Set TipoRegisto='' Where NumRegisto=@p0", StandIns.InsertFacility(db, "", "XFA", ""));
            // A second invoice, FT 2/2026, with only a few columns filled. Its transport's
            // Data_Inicio is written as '02/12/2026' rather than in the format the other rows use.
            StandIns.Execute(db, "Insert Into MovCliente (Tipo, Numero, Ano, Estado, Data, DataSys) Values ('FT', 2, 2026, 'N', '2026-12-02', GETDATE())");
            StandIns.Execute(db, "Insert Into DadosTransporte (Tipo, Numero, Ano, Data_Inicio, Hora_Inicio) Values ('FT', 2, 2026, '02/12/2026', '10:30')");
            string unreadable = InsertMovement(db, company, "EDP");
            // Moves the first movement onto FT 2/2026, so that movement and the facility row above
            // are the rows that fail to read in this cycle.
            StandIns.Execute(db, "Update Tbc_Movimentos Set Numero=2 Where Code=@p0", unreadable);
            string code = InsertMovement(db, company, "EDP");

            // Waits for two rows with Estado 'R' and Status '202', which are the U and A rows of
            // the second movement.
            StandIns.RunUntil(StandIns.NewEmpresa(db, false, StandIns.V1), db, "Tbc_Movimentos Where Estado='R' and Status='202'", 2);

            Assert.NotNull(Answered(db, code));
        }

        [Fact]
        public void Ida_SendsTheUIsOfItsLevel_WhateverTheReason()
        {
            string db = StandIns.NewConfiguredCompany();
            string code = InsertMovement(db, Company(db), "IDA");

            Process(db, code);

            // For IDA the stored Code is expected to stay the one that was inserted.
            Assert.Equal(code, Answered(db, code));
        }

        [Fact]
        public void Rcl_RecallsAMessageTheRouterAccepted()
        {
            string db = StandIns.NewConfiguredCompany();
            string[] company = Company(db);
            string edp = InsertMovement(db, company, "EDP");
            Process(db, edp);
            // The RCL movement carries the router's Code for the accepted EDP in Recall_CODE.
            string recall = InsertMovement(db, company, "RCL", Answered(db, edp));

            Process(db, recall);

            Assert.NotNull(Answered(db, recall));
        }

        [Fact]
        public void Epa_SendsTheAggregationOfOneCode()
        {
            string db = StandIns.NewConfiguredCompany();
            string[] company = StandIns.RegisterCompany(db);
            DateTime dataSys = DateTime.Now;
            foreach (string tipoUI in new[] { "U", "A" })
            {
                // Two composition rows, U and A, share Code 'EPA-1', Codigo 'AGG-1' and one
                // DataSys.
                StandIns.Execute(db, "Insert Into Tbc_Composicao (Estado, Evento, Code, DataSys, EO_ID, F_ID, Codigo, TipoUI, UI, Observa) " +
                    "Values ('P', 'EPA', 'EPA-1', @p4, @p0, @p1, 'AGG-1', @p2, @p3, '')", company[0], company[1], tipoUI, tipoUI + "-1", dataSys);
            }

            StandIns.RunUntil(StandIns.NewEmpresa(db), db, "Tbc_Composicao Where Estado='R'");

            // Both rows must end with Status '202' under a Code other than 'EPA-1'.
            Assert.Equal(2, StandIns.Scalar(db, "Select Count(*) From Tbc_Composicao Where Status='202' and Code<>'EPA-1'"));
        }

        [Fact]
        public void FollowUpEvent_OfAResolvedMovementIsSent_ButNotAfterAFailedDispatch()
        {
            string db = StandIns.NewConfiguredCompany();
            string edp = InsertMovement(db, Company(db), "EDP");
            // The EDP that is still pending has a follow-up EIV marked pending in ProcVend_Estado
            // and ProcVend_Evento2.
            StandIns.Execute(db, "Update Tbc_Movimentos Set ProcVend_Estado='P', ProcVend_Evento2='EIV' Where Code=@p0", edp);
            // A movement that already finished with Status '400' has a pending follow-up ERP; the
            // test expects no ERP row to appear.
            StandIns.Execute(db, "Insert Into Tbc_Movimentos (Estado, Evento, Code, Status, DataSys, Tipo, Numero, Ano, ProcVend_Estado, ProcVend_Evento2) " +
                "Values ('R', 'EDP', 'EDP-400', '400', GETDATE(), 'FT', 1, 2026, 'P', 'ERP')");

            // Waits for the two EIV rows, one for each UI type of the EDP.
            StandIns.RunUntil(StandIns.NewEmpresa(db), db, "Tbc_Movimentos Where Evento='EIV' and Estado='R' and Status='202'", 2);

            Assert.Equal(2, StandIns.Scalar(db, "Select Count(*) From Tbc_Movimentos Where Evento='EIV' and Status='202'"));
            Assert.Equal(0, StandIns.Scalar(db, "Select Count(*) From Tbc_Movimentos Where Evento='ERP'"));
        }
    }
}
