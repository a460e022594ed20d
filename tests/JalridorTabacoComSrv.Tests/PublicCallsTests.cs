/*
 * Tests the public test methods of Empresa. TestResponse must turn a response's JSON into a
 * Service_Response, or give null for text that is not JSON. TEST_Transloading and TEST_ReportUis
 * must answer a message for empty lists, give "" when they send, and produce ETL and IRA requests
 * that the router answers with 202.
 */
using CalvaFen;
using Xunit;

namespace JalridorTabacoComSrv.Tests
{
    [Collection("StandIns")]
    public class PublicCallsTests
    {
        private static Empresa NovaEmpresa()
        {
            return new Empresa("127.0.0.1", "TabacoTeste", "tabaco", "tabaco", false, "2019-05-20");
        }

        [Fact]
        public void TestResponse_ReadsTheFieldsOfAResponse()
        {
            Service_Response resp = NovaEmpresa().TestResponse(
                "{\"Status\":\"400\",\"Code\":\"C-1\",\"Req_Status\":\"CONCLUDED\",\"Errors\":[{\"Error_Code\":\"EO_ID_INVALID\",\"Error_Descr\":\"Unknown EO_ID\"}],\"Req_upUI\":[\"U1\",\"U2\"]}");

            Assert.Equal("400", resp.Status);
            Assert.Equal("C-1", resp.Code);
            Assert.Equal("CONCLUDED", resp.Req_Status);
            Assert.Equal("EO_ID_INVALID", Assert.Single(resp.Errors).Error_Code);
            Assert.Equal(new[] { "U1", "U2" }, resp.Req_upUI);
        }

        [Fact]
        public void TestResponse_GivesNullForTextThatIsNotJson()
        {
            Assert.Null(NovaEmpresa().TestResponse("<html>Bad Gateway</html>"));
        }

        [Fact]
        public void TestCalls_AnswerTheirMessageForEmptyLists()
        {
            Empresa empresa = NovaEmpresa();
            // A list that is empty or holds only whitespace gives the message; the two messages
            // differ in case.
            Assert.Equal("Lista dos Uis Vazia", empresa.TEST_Transloading("", " "));
            Assert.Equal("Lista dos UIS vazia", empresa.TEST_ReportUis("  "));
        }

        [Fact]
        public void TestCalls_SendAnEtlAndAnIraThatTheRouterAccepts()
        {
            // 999999990 is one of the test companies, which send the test EO_ID and F_ID
            string db = StandIns.NewConfiguredCompany(StandIns.IncmSecret, "999999990");
            Empresa empresa = StandIns.NewEmpresa(db);
            // RefreshConfig(false) runs before the test calls, as in StandIns.Processa.
            empresa.RefreshConfig(false);

            // Lists are separated by CRLF; "" means the call went through.
            Assert.Equal("", empresa.TEST_Transloading("UPUI0001\r\nUPUI0002", "AUI0001"));
            Assert.Equal("", empresa.TEST_ReportUis("AUI0001\r\nAUI0002"));

            // Polls ServicesOutput for up to about 5 seconds (50 × 100 ms) until the IRA line
            // shows up.
            for (int i = 0; i < 50 && !StandIns.ServicesOutput.Contains("router/ IRA 202"); i++) System.Threading.Thread.Sleep(100);
            Assert.Contains("router/ ETL 202", StandIns.ServicesOutput);
            Assert.Contains("router/ IRA 202", StandIns.ServicesOutput);
        }
    }
}
