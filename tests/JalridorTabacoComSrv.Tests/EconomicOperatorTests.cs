using System;
using System.Net;
using CalvaFen;
using Xunit;

namespace JalridorTabacoComSrv.Tests
{
    [Collection("StandIns")]
    public class EconomicOperatorTests
    {
        [Fact]
        public void Reo_IsRegisteredWithATokenFromTheStoredSecret()
        {
            string db = StandIns.NewConfiguredCompany();
            StandIns.InsertReo(db, "", "501000001");
            string code = (string)StandIns.Scalar(db, "Select Code From Tbc_RegistosEO");

            StandIns.RunUntil(StandIns.NewEmpresa(db, false, StandIns.V1), db, "Tbc_RegistosEO Where Estado='R'");

            Assert.Equal(1, StandIns.Scalar(db, "Select Count(*) From Tbc_RegistosEO Where Status='202' and Req_Status='RECEIVED' and Code=@p0", code));
        }

        [Fact]
        public void Reo_WithAWrongSecretGetsNoTokenAndEndsWith401()
        {
            string db = StandIns.NewConfiguredCompany("not-the-secret");
            StandIns.InsertReo(db, "", "501000002");

            StandIns.RunUntil(StandIns.NewEmpresa(db, false, StandIns.V1), db, "Tbc_RegistosEO Where Estado='R'");

            Assert.Equal("401", StandIns.Scalar(db, "Select Status From Tbc_RegistosEO"));
        }

        [Fact]
        public void IeoForAReoInStateE_StoresTheIssuedIds()
        {
            string db = StandIns.NewConfiguredCompany();

            string eoId = StandIns.RegisterOperator(db, "");

            Assert.StartsWith("EOPT", eoId);
            Assert.Equal(1, StandIns.Scalar(db, "Select Count(*) From Tbc_RegistosEO Where Estado='R' and Req_Status='CONCLUDED' and EO_Code<>''"));
        }

        [Fact]
        public void Ieo_FindsTheOperatorByItsTaxNumber()
        {
            string db = StandIns.NewConfiguredCompany();
            string eoId = StandIns.RegisterOperator(db, "C001");
            StandIns.Execute(db, "Insert Into Tbc_RegistosEO (Estado, Evento, Code, EO_Cliente, TAX_N) " +
                "Select 'P', 'IEO', NEWID(), 'C002', TAX_N From Tbc_RegistosEO Where EO_ID=@p0", eoId);
            int row = StandIns.LastRow(db, "Tbc_RegistosEO");
            Empresa empresa = StandIns.NewEmpresa(db);

            StandIns.Processa(empresa, db, conn => empresa.ProcessaRegisto_RegistosEO(conn, row));

            Assert.Equal(eoId, StandIns.Scalar(db, "Select EO_ID From Tbc_RegistosEO Where NumRegisto=@p0 and Status='202'", row));
        }

        /// <summary>
        /// The new CEO row is pending ('P') with fixed address data, Rua Nova 2 in Porto. The
        /// method returns the value of LastRow, which the tests use as NumRegisto.
        /// </summary>
        private static int InsertCeo(string db, string eoId)
        {
            StandIns.Execute(db, "Insert Into Tbc_RegistosEO (Estado, Evento, Code, EO_Cliente, EO_ID, EO_Code, EO_Profile, EO_Name1, " +
                "EO_Address, EO_City, EO_PostalCode, EO_CountryReg, EO_Email, VAT_R, TAX_N, EO_ExciseNumber1, OtherEOID_R, Reg_3RD) " +
                "Values ('P', 'CEO', NEWID(), 'C001', @p0, '1', '1', 'Tabacaria Nova', 'Rua Nova 2', 'Porto', '4000-001', 'PT', " +
                "'nova@teste.pt', 0, '', 0, 0, 0)", eoId);
            return StandIns.LastRow(db, "Tbc_RegistosEO");
        }

        [Fact]
        public void Ceo_GoesAsV1BeforeDataMudaV2AndAsV2After_AndIsLogged()
        {
            string db = StandIns.NewConfiguredCompany();
            string eoId = StandIns.RegisterOperator(db, "C001");
            Empresa v1 = StandIns.NewEmpresa(db, true, StandIns.V1), v2 = StandIns.NewEmpresa(db, true);

            int row1 = InsertCeo(db, eoId);
            StandIns.Processa(v1, db, conn => v1.ProcessaRegisto_RegistosEO(conn, row1));
            int row2 = InsertCeo(db, eoId);
            StandIns.Processa(v2, db, conn => v2.ProcessaRegisto_RegistosEO(conn, row2));

            string request1 = (string)StandIns.Scalar(db, "Select Request From Tbc_PedidosLog, Tbc_RegistosEO Where Tbc_PedidosLog.Code=Tbc_RegistosEO.Code and NumRegisto=@p0", row1);
            string request2 = (string)StandIns.Scalar(db, "Select Request From Tbc_PedidosLog, Tbc_RegistosEO Where Tbc_PedidosLog.Code=Tbc_RegistosEO.Code and NumRegisto=@p0", row2);
            Assert.Contains("\"EO_Address\":\"Rua Nova 2\"", request1);
            Assert.Contains("\"EO_City\":\"Porto\"", request1);
            Assert.Contains("\"EO_StreetName\":\"Rua Nova 2\"", request2);
            Assert.Contains("\"EO_Municipality\":\"Porto\"", request2);
            Assert.Equal(2, StandIns.Scalar(db, "Select Count(*) From Tbc_RegistosEO Where Evento='CEO' and Estado='R' and Status='202'"));
        }

        [Fact]
        public void Deo_DeregistersTheOperator_AndLaterErrorsAreFiled()
        {
            string db = StandIns.NewConfiguredCompany();
            string eoId = StandIns.RegisterOperator(db, "C001");
            StandIns.Execute(db, "Insert Into Tbc_RegistosEO (Estado, Evento, Code, EO_Cliente, EO_ID, EO_Code, Reg_3RD) Values ('P', 'DEO', NEWID(), 'C001', @p0, '1', 0)", eoId);
            int deo = StandIns.LastRow(db, "Tbc_RegistosEO");
            Empresa empresa = StandIns.NewEmpresa(db, false, StandIns.V1);

            StandIns.Processa(empresa, db, conn => empresa.ProcessaRegisto_RegistosEO(conn, deo));
            int ceo = InsertCeo(db, eoId);
            StandIns.Processa(empresa, db, conn => empresa.ProcessaRegisto_RegistosEO(conn, ceo));

            Assert.Equal("202", StandIns.Scalar(db, "Select Status From Tbc_RegistosEO Where NumRegisto=@p0", deo));
            Assert.Equal("400", StandIns.Scalar(db, "Select Status From Tbc_RegistosEO Where NumRegisto=@p0", ceo));
            Assert.Equal("EO_ID_UNKNOWN", StandIns.Scalar(db, "Select Error_Code From Tbc_ErrorLog, Tbc_RegistosEO Where Tbc_ErrorLog.Code=Tbc_RegistosEO.Code and NumRegisto=@p0", ceo));
        }

        [Fact]
        public void FixedToken_FromTbcConfigIsUsedWithoutAskingForOne()
        {
            string db = StandIns.NewConfiguredCompany("not-the-secret");
            StandIns.Execute(db, "Update Tbc_Config Set INCMToken=@p0", StandIns.IncmFixedToken);
            int row = StandIns.InsertReo(db, "", "501000003");
            Empresa empresa = StandIns.NewEmpresa(db, false, StandIns.V1);

            StandIns.Processa(empresa, db, conn => empresa.ProcessaRegisto_RegistosEO(conn, row));

            Assert.Equal("202", StandIns.Scalar(db, "Select Status From Tbc_RegistosEO"));
        }

        [Fact]
        public void ExpiredToken_IsRenewedAndTheRequestRepeated()
        {
            string db = StandIns.NewConfiguredCompany();
            int first = StandIns.InsertReo(db, "", "501000004"), second = StandIns.InsertReo(db, "", "501000005");
            Empresa empresa = StandIns.NewEmpresa(db, false, StandIns.V1);
            empresa.RefreshConfig(false);

            using (var conn = new System.Data.SqlClient.SqlConnection(StandIns.ConnectionString(db)))
            {
                conn.Open();
                empresa.ProcessaRegisto_RegistosEO(conn, first);
                System.Threading.Thread.Sleep(2500); // the stand-in's tokens last 2 s
                empresa.ProcessaRegisto_RegistosEO(conn, second);
            }

            Assert.Equal(2, StandIns.Scalar(db, "Select Count(*) From Tbc_RegistosEO Where Status='202'"));
        }

        [Fact]
        public void Requests_LeaveSsl3OffAndOneCertificateCheck()
        {
            string db = StandIns.NewConfiguredCompany();
            int first = StandIns.InsertReo(db, "", "501000006"), second = StandIns.InsertReo(db, "", "501000007");
            Empresa empresa = StandIns.NewEmpresa(db, false, StandIns.V1);

            StandIns.Processa(empresa, db, conn => empresa.ProcessaRegisto_RegistosEO(conn, first));
            StandIns.Processa(empresa, db, conn => empresa.ProcessaRegisto_RegistosEO(conn, second));

#pragma warning disable CS0618 // Ssl3 is obsolete, which is why it must stay off
            // ServicePointManager settings are process-wide, so checking them after two requests
            // shows that processing leaves Ssl3 off.
            Assert.False(ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Ssl3));
#pragma warning restore CS0618
            // GetInvocationList throws if no callback is set. Exactly one delegate after two
            // requests means that processing a row must not add the callback again on every call.
            Assert.Single(ServicePointManager.ServerCertificateValidationCallback.GetInvocationList());
        }

        [Fact]
        public void UnreachableServices_AreFiledAsAnErrorOfTheRow()
        {
            string db = StandIns.NewConfiguredCompany();
            StandIns.Execute(db, "Update Tbc_Config Set INCMEnderecoServico='http://127.0.0.1:1/incm', INCMEnderecoAutentica='http://127.0.0.1:1/incm/auth'");
            int row = StandIns.InsertReo(db, "", "501000008");
            Empresa empresa = StandIns.NewEmpresa(db, false, StandIns.V1);

            StandIns.Processa(empresa, db, conn => empresa.ProcessaRegisto_RegistosEO(conn, row));

            Assert.Equal(1, StandIns.Scalar(db, "Select Count(*) From Tbc_ErrorLog, Tbc_RegistosEO Where Tbc_ErrorLog.Code=Tbc_RegistosEO.Code and NumRegisto=@p0 and Error_Descr<>''", row));
        }
    }
}
