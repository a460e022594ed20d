/*
 * Tests the processing of composition request rows. Each test inserts a pending row into
 * Tbc_PedidosComposicao for a registered company, runs ProcessaRegisto_PedidosComposicao on it one
 * or more times, and reads columns back. An ISA row goes from P to E with RUI_CODE filled, then to
 * R with its codes stored. A paid-pending ISA stays at E. RCL rows end with status 202 or 400.
 */
using CalvaFen;
using Xunit;

namespace JalridorTabacoComSrv.Tests
{
    [Collection("StandIns")]
    public class UiRequestTests
    {
        /// <summary>
        /// company[0] fills EO_ID and company[1] fills F_ID; the row starts in state 'P' with an
        /// empty RUI_CODE, and its number is read back as the table's last row.
        /// </summary>
        private static int InsertRequest(string db, string[] company, string evento, int quantity, string recallCode = "")
        {
            StandIns.Execute(db, "Insert Into Tbc_PedidosComposicao (Estado, Evento, Code, DataSys, EO_ID, F_ID, NumCodigos, EAN, Motivo, MotivoOutro, Recall_CODE, RUI_CODE) " +
                "Values ('P', @p0, NEWID(), GETDATE(), @p1, @p2, @p3, '5601234567890', 1, '', @p4, '')", evento, company[0], company[1], quantity, recallCode);
            return StandIns.LastRow(db, "Tbc_PedidosComposicao");
        }

        /// <summary>
        /// A new Empresa is built on each call, so between passes only the database row carries
        /// state.
        /// </summary>
        private static void Process(string db, int row)
        {
            Empresa empresa = StandIns.NewEmpresa(db);
            StandIns.Processa(empresa, db, conn => empresa.ProcessaRegisto_PedidosComposicao(conn, row));
        }

        /// <summary>
        /// field is concatenated into the SQL text, so callers pass only column names.
        /// </summary>
        private static object Field(string db, string field, int row)
        {
            return StandIns.Scalar(db, "Select " + field + " From Tbc_PedidosComposicao Where NumRegisto=@p0", row);
        }

        [Fact]
        public void Isa_WaitsForItsCodes_AndRuiStoresThem()
        {
            string db = StandIns.NewConfiguredCompany();
            int row = InsertRequest(db, StandIns.RegisterCompany(db), "ISA", 3);

            Process(db, row);
            Assert.Equal("E", Field(db, "Estado", row));
            Assert.NotEqual("", Field(db, "RUI_CODE", row));

            // The second pass uses the RUI_CODE stored by the first to fetch the codes.
            Process(db, row);
            Assert.Equal("R", Field(db, "Estado", row));
            // Three requested codes are joined with ';', so the split yields 3 parts.
            Assert.Equal(3, ((string)Field(db, "RET_Codigos", row)).Split(';').Length);
        }

        [Fact]
        public void Isa_PendingWithARetrievalCodeAlreadyStored_IsSentAsIsa()
        {
            string db = StandIns.NewConfiguredCompany();
            int row = InsertRequest(db, StandIns.RegisterCompany(db), "ISA", 2);
            // Even with RUI_CODE already set, two passes still yield the 2 codes.
            StandIns.Execute(db, "Update Tbc_PedidosComposicao Set RUI_CODE=NEWID() Where NumRegisto=@p0", row);

            Process(db, row);
            Process(db, row);

            Assert.Equal(2, ((string)Field(db, "RET_Codigos", row)).Split(';').Length);
        }

        [Fact]
        public void Rui_WhilePaymentIsPending_KeepsTheRequestWaiting()
        {
            string db = StandIns.NewConfiguredCompany();
            int row = InsertRequest(db, StandIns.RegisterCompany(db), "ISA", 5000);

            // With 5000 codes requested, the second pass leaves the row at E instead of R.
            Process(db, row);
            Process(db, row);

            Assert.Equal("E", Field(db, "Estado", row));
            Assert.Equal("PAYMENT_PENDING", Field(db, "Req_Status", row));
        }

        [Fact]
        public void Rcl_RecallsAnIssuedRequest_AndAnUnknownOneIsAnErrorFiled()
        {
            string db = StandIns.NewConfiguredCompany();
            string[] company = StandIns.RegisterCompany(db);
            int isa = InsertRequest(db, company, "ISA", 1);
            Process(db, isa);
            // The recall points at the Code of the processed ISA row; the next one uses a code
            // that no row was issued with.
            int recall = InsertRequest(db, company, "RCL", 0, (string)Field(db, "Code", isa));
            int unknown = InsertRequest(db, company, "RCL", 0, "NOT-ISSUED");

            Process(db, recall);
            Process(db, unknown);

            Assert.Equal("202", Field(db, "Status", recall));
            Assert.Equal("400", Field(db, "Status", unknown));
            Assert.Equal("RECALL_CODE_UNKNOWN", StandIns.Scalar(db, "Select Error_Code From Tbc_ErrorLog Where Code=@p0", Field(db, "Code", unknown)));
        }
    }
}
