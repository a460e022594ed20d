/*
 * Tests the handling of facility rows in Tbc_RegistosInst. An RFA row is expected to get an F_ID
 * that starts with "FPT", and CFA and DFA rows are expected to keep the F_ID they carry. Other
 * tests check what happens to a repeated Code or a wrong INCM key, and that a TNE request updates
 * the listed facilities and inserts the missing ones. Each test builds a fresh configured company,
 * registers operator C001 and inserts rows with StandIns.InsertFacility. It then sends the rows
 * either directly through ProcessaRegisto_RegistosInst or on the timer through RunUntil, and reads
 * the outcome back by NumRegisto.
 */
using CalvaFen;
using Xunit;

namespace JalridorTabacoComSrv.Tests
{
    [Collection("StandIns")]
    public class FacilityTests
    {
        /// <summary>
        /// Sends one row on a connection of its own; whether it goes as version 1 or version 2
        /// depends only on the DataMuda_v2 of the Empresa passed in.
        /// </summary>
        private static void Process(string db, Empresa empresa, int row)
        {
            StandIns.Processa(empresa, db, conn => empresa.ProcessaRegisto_RegistosInst(conn, row));
        }

        /// <summary>
        /// Reads F_ID only from a row that ended with Estado 'R' and Status '202', so a row that
        /// failed gives null and the callers' StartsWith or Equal fails.
        /// </summary>
        private static string FacilityId(string db, int row)
        {
            return (string)StandIns.Scalar(db, "Select F_ID From Tbc_RegistosInst Where NumRegisto=@p0 and Estado='R' and Status='202'", row);
        }

        [Fact]
        public void Rfa_StoresTheIssuedFacilityId_InV1AndV2()
        {
            string db = StandIns.NewConfiguredCompany();
            StandIns.RegisterOperator(db, "C001");
            // Both rows are inserted before either is sent; with no code argument, each gets its
            // own Code from NEWID().
            int v1 = StandIns.InsertFacility(db, "C001", "RFA", ""), v2 = StandIns.InsertFacility(db, "C001", "RFA", "");

            // The V1 date, 2099-01-01, makes this company send version 1; the default date of
            // NewEmpresa is used for version 2 on the next line.
            Process(db, StandIns.NewEmpresa(db, false, StandIns.V1), v1);
            Process(db, StandIns.NewEmpresa(db), v2);

            Assert.StartsWith("FPT", FacilityId(db, v1));
            Assert.StartsWith("FPT", FacilityId(db, v2));
        }

        [Fact]
        public void CfaAndDfa_KeepTheFacilityId_InV1AndV2()
        {
            string db = StandIns.NewConfiguredCompany();
            StandIns.RegisterOperator(db, "C001");
            int rfa = StandIns.InsertFacility(db, "C001", "RFA", "");
            Empresa v1 = StandIns.NewEmpresa(db, false, StandIns.V1), v2 = StandIns.NewEmpresa(db);
            Process(db, v1, rfa);
            string fId = FacilityId(db, rfa);

            // All three rows carry the F_ID that the RFA received, so any change the service makes
            // to the F_ID shows up in the assertions below.
            int cfa1 = StandIns.InsertFacility(db, "C001", "CFA", fId), cfa2 = StandIns.InsertFacility(db, "C001", "CFA", fId), dfa = StandIns.InsertFacility(db, "C001", "DFA", fId);
            Process(db, v1, cfa1);
            Process(db, v2, cfa2);
            Process(db, v1, dfa);

            Assert.Equal(fId, FacilityId(db, cfa1));
            Assert.Equal(fId, FacilityId(db, cfa2));
            Assert.Equal(fId, FacilityId(db, dfa));
        }

        [Fact]
        public void RequestAgainRule_ARepeatedCodeIsDoneAnUnauthorisedRequestGoesAgain()
        {
            string db = StandIns.NewConfiguredCompany();
            StandIns.RegisterOperator(db, "C001");
            Empresa empresa = StandIns.NewEmpresa(db, false, StandIns.V1);
            int rfa = StandIns.InsertFacility(db, "C001", "RFA", "");
            Process(db, empresa, rfa);
            // Reuses the Code of the RFA that was already sent, through the code argument of
            // InsertFacility, so this second request repeats a Code.
            int repeated = StandIns.InsertFacility(db, "C001", "RFA", "", (string)StandIns.Scalar(db, "Select Code From Tbc_RegistosInst Where NumRegisto=@p0", rfa));
            Process(db, empresa, repeated);
            // The repeated Code is expected to leave the row finished, with Estado 'R' and Status
            // '403'.
            Assert.Equal(1, StandIns.Scalar(db, "Select Count(*) From Tbc_RegistosInst Where NumRegisto=@p0 and Estado='R' and Status='403'", repeated));

            // Replaces the stored INCM key with a value that Encrypt did not produce. The next
            // request is then expected to stay pending (Estado 'P') with Status '401', so it is
            // left to be sent again.
            StandIns.Execute(db, "Update Tbc_Config Set INCMChave='not-the-secret'");
            int unauthorised = StandIns.InsertFacility(db, "C001", "RFA", "");
            Process(db, empresa, unauthorised);
            Assert.Equal(1, StandIns.Scalar(db, "Select Count(*) From Tbc_RegistosInst Where NumRegisto=@p0 and Estado='P' and Status='401'", unauthorised));
        }

        [Fact]
        public void Tne_UpdatesTheListedFacilitiesAndInsertsTheMissingOnes()
        {
            string db = StandIns.NewConfiguredCompany();
            // The EO_ID is kept because the TNE request row must name the operator.
            string eoId = StandIns.RegisterOperator(db, "C001");
            Empresa empresa = StandIns.NewEmpresa(db, false, StandIns.V1);
            int kept = StandIns.InsertFacility(db, "C001", "RFA", ""), missing = StandIns.InsertFacility(db, "C001", "RFA", "");
            Process(db, empresa, kept);
            Process(db, empresa, missing);
            // The F_ID is read before the delete, because afterwards it is the only way to find
            // the row that TNE puts back.
            string missingId = FacilityId(db, missing);
            StandIns.Execute(db, "Delete From Tbc_RegistosInst Where NumRegisto=@p0", missing);
            // A pending TNE request for the operator, with empty TAX_N and F_ID; it is sent on the
            // timer, not through a direct call.
            StandIns.Execute(db, "Insert Into Tbc_PedidosInf (Estado, Evento, Code, TAX_N, EO_ID, F_ID) Values ('P', 'TNE', NEWID(), '', @p0, '')", eoId);

            StandIns.RunUntil(empresa, db, "Tbc_PedidosInf Where Estado='R'");

            // The facility that was not deleted is expected to be updated in place, with
            // ActServico set to 1.
            Assert.Equal(1, StandIns.Scalar(db, "Select ActServico From Tbc_RegistosInst Where NumRegisto=@p0", kept));
            // The deleted facility must be back under its old F_ID, for client C001, with the city
            // that InsertFacility wrote and ActServico 1.
            Assert.Equal(1, StandIns.Scalar(db, "Select Count(*) From Tbc_RegistosInst Where F_ID=@p0 and EO_Cliente='C001' and F_City='Lisboa' and ActServico=1", missingId));
        }
    }
}
