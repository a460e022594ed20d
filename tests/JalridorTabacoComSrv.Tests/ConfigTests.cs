/*
 * Checks that RefreshConfig writes back the Tbc_Status row with code 400: it must recreate the row
 * when it is deleted and restore it when its description and Sucesso were altered.
 */
using Xunit;

namespace JalridorTabacoComSrv.Tests
{
    [Collection("StandIns")]
    public class ConfigTests
    {
        [Fact]
        public void RefreshConfig_EnsuresTheStatusRowFor400()
        {
            string db = StandIns.NewCompany();
            StandIns.Execute(db, "Delete From Tbc_Status Where Codigo='400'");
            StandIns.NewEmpresa(db).RefreshConfig(false);
            Assert.Equal(0, StandIns.Scalar(db, "Select Sucesso From Tbc_Status Where Codigo='400'"));

            // The later count only finds a row with Sucesso 0 and a description other than 'x', so
            // a refresh that only inserted missing rows would fail here.
            StandIns.Execute(db, "Update Tbc_Status Set Descricao='x', Sucesso=1 Where Codigo='400'");
            StandIns.NewEmpresa(db).RefreshConfig(false);
            Assert.Equal(1, StandIns.Scalar(db, "Select Count(*) From Tbc_Status Where Codigo='400' and Sucesso=0 and Descricao<>'x'"));
        }
    }
}
