using System;
using Xunit;

namespace JalridorTabacoComSrv.Tests
{
    [Collection("StandIns")]
    public class EconomicOperatorTests
    {
        private const string V1 = "2099-01-01";
        private readonly StandIns mStandIns;

        public EconomicOperatorTests(StandIns standIns)
        {
            mStandIns = standIns;
        }

        private static string InsertReo(string db, string taxN)
        {
            string code = Guid.NewGuid().ToString();
            StandIns.Execute(db, "Insert Into Tbc_RegistosEO (Estado, Evento, Code, EO_Cliente, EO_Profile, EO_Name1, EO_Address, EO_CountryReg, " +
                "EO_Email, VAT_R, VAT_N, TAX_N, EO_ExciseNumber1, OtherEOID_R, Reg_3RD) " +
                "Values ('P', 'REO', @p0, '', '1;2', 'Tabacaria Teste', 'Rua Direita 1', 'PT', 'eo@teste.pt', 1, @p1, @p1, 0, 0, 0)", code, taxN);
            return code;
        }

        [Fact]
        public void Reo_IsRegisteredWithATokenFromTheStoredSecret()
        {
            string db = mStandIns.NewConfiguredCompany();
            string code = InsertReo(db, "501000001");

            StandIns.RunUntil(StandIns.NewEmpresa(db, false, V1), db, "Tbc_RegistosEO Where Estado='R'");

            Assert.Equal(1, StandIns.Scalar(db, "Select Count(*) From Tbc_RegistosEO Where Status='202' and Req_Status='RECEIVED' and Code=@p0", code));
        }

        [Fact]
        public void Reo_WithAWrongSecretGetsNoTokenAndEndsWith401()
        {
            string db = mStandIns.NewConfiguredCompany("not-the-secret");
            InsertReo(db, "501000002");

            StandIns.RunUntil(StandIns.NewEmpresa(db, false, V1), db, "Tbc_RegistosEO Where Estado='R'");

            Assert.Equal("401", StandIns.Scalar(db, "Select Status From Tbc_RegistosEO"));
        }
    }
}
