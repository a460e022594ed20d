/*
 * Runs the built executable as a separate process under mono-service, each time in a fresh folder
 * with its own config and event log. The tests check that the service answers a pending REO row,
 * that it writes a failure to reach its database to the event log, and that it stops on SIGTERM.
 * They also check that sending pauses while the global temporary table ##TabacoServiceStop holds
 * the company, and resumes once the row is deleted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace JalridorTabacoComSrv.Tests
{
    [Collection("StandIns")]
    public class ServiceTests
    {
        // The service under mono-service (in the foreground), with its own config and event log folder
        private static Process StartService(string dir, string database, string password)
        {
            // The executable is copied next to the config written below, so the service reads this
            // folder's appSettings.
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JalridorTabacoComSrv.exe"), Path.Combine(dir, "JalridorTabacoComSrv.exe"));
            // WriteLog is off and DataMuda_v2 is V1, so the service sends version 1 messages.
            File.WriteAllText(Path.Combine(dir, "JalridorTabacoComSrv.exe.config"), string.Format(
                "<configuration><appSettings><add key=\"SqlServer\" value=\"{0}\" /><add key=\"SqlDB\" value=\"{1}\" />" +
                "<add key=\"SqlLogin\" value=\"{2}\" /><add key=\"SqlPwd\" value=\"{3}\" /><add key=\"WriteLog\" value=\"0\" />" +
                "<add key=\"DataMuda_v2\" value=\"{4}\" /></appSettings></configuration>", StandIns.Server, database, StandIns.Login, password, StandIns.V1));
            // --no-daemon keeps the service in the foreground, so the returned Process is the
            // service itself. -l gives its lock file and -d its working folder.
            ProcessStartInfo psi = new ProcessStartInfo("mono-service", string.Format("--no-daemon -l:{0}/service.lock -d:{0} JalridorTabacoComSrv.exe", dir)) { UseShellExecute = false };
            // Sends the service's event log entries to files under dir/eventlog, where
            // Service_WritesADatabaseItCannotReachToTheEventLog looks for them.
            psi.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(dir, "eventlog");
            return Process.Start(psi);
        }

        private static void Stop(Process service)
        {
            // Sends SIGTERM through kill and gives the service up to 15 seconds to exit.
            Process.Start("kill", "-TERM " + service.Id).WaitForExit();
            Assert.True(service.WaitForExit(15000), "the service did not stop on SIGTERM");
        }

        [Fact]
        public void Service_UnderMonoService_AnswersAPendingRowAndStopsOnSigterm()
        {
            string db = StandIns.NewConfiguredCompany();
            StandIns.InsertReo(db, "", "502000001");

            Process service = StartService(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), db, StandIns.Password);
            // Polls for up to about 20 seconds (100 × 200 ms) until the REO row leaves Estado 'P'.
            for (int i = 0; i < 100 && (string)StandIns.Scalar(db, "Select Estado From Tbc_RegistosEO") != "R"; i++) Thread.Sleep(200);
            Stop(service);

            Assert.Equal("202", StandIns.Scalar(db, "Select Status From Tbc_RegistosEO"));
        }

        [Fact]
        public void Service_WritesADatabaseItCannotReachToTheEventLog()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string log = Path.Combine(dir, "eventlog", "Application");

            // Uses the database name "TabacoEmp1" with a wrong password, so RefreshConfig cannot
            // open the database.
            Process service = StartService(dir, "TabacoEmp1", "not-the-password");
            // Waits up to about 20 seconds for the first file under eventlog/Application.
            for (int i = 0; i < 100 && !(Directory.Exists(log) && Directory.GetFiles(log).Length > 0); i++) Thread.Sleep(200);
            Stop(service);

            Assert.Contains("RefreshConfig", File.ReadAllText(Directory.GetFiles(log)[0]));
        }

        [Fact]
        public void Pause_NothingIsSentWhileTheStopTableHoldsTheCompany()
        {
            string db = StandIns.NewConfiguredCompany();
            StandIns.InsertReo(db, "", "502000002");
            // A global temporary table (##) in master is visible to the Empresa's own connections;
            // the finally block drops it even when an assertion fails.
            StandIns.Execute("master", "Create Table ##TabacoServiceStop (NumRegisto int identity(1,1), Empresa varchar(4))");
            try
            {
                // Holds the last 4 characters of the database name, for example "3c4d" from
                // "TabacoTeste1a2b3c4d", which fits varchar(4).
                StandIns.Execute("master", "Insert Into ##TabacoServiceStop (Empresa) Values (@p0)", db.Substring(db.Length - 4));
                var empresa = StandIns.NewEmpresa(db, false, StandIns.V1);
                empresa.RefreshConfig();
                // For these 3 seconds the timer runs, and the REO row must still be pending.
                Thread.Sleep(3000);
                Assert.Equal("P", StandIns.Scalar(db, "Select Estado From Tbc_RegistosEO"));

                // Once the row is deleted, sending is expected to resume, and the REO is answered
                // with 202.
                StandIns.Execute("master", "Delete From ##TabacoServiceStop");
                StandIns.WaitFor(db, "Tbc_RegistosEO Where Estado='R'");
                empresa.StopProcesses();
                Assert.Equal("202", StandIns.Scalar(db, "Select Status From Tbc_RegistosEO"));
            }
            finally
            {
                StandIns.Execute("master", "Drop Table ##TabacoServiceStop");
            }
        }
    }
}
