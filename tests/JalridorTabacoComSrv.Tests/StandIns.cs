/*
 * The test collection "StandIns" shares one instance of this class, and xUnit runs the tests in a
 * shared collection one after another. The constructor starts the SQL Server and INCM/router
 * programs with dotnet and waits until each answers on its TCP port; Dispose kills them. The
 * static helpers build a database for each test, write Tbc_Config with the encrypted secrets, and
 * run SQL with positional @p0… parameters. They also register operators and facilities through the
 * real Empresa and poll the database until a condition holds.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using CalvaFen;
using Xunit;

namespace JalridorTabacoComSrv.Tests
{
    // Starts the stand-ins of stubs/ (built with the solution) for the tests, and gives each
    // test a company database made from db/schema.sql.
    public sealed class StandIns : IDisposable
    {
        /// <summary>
        /// Host and port in the form SqlClient takes, "host,port"; it matches the --port given to
        /// SqlServerStandIn.
        /// </summary>
        public const string Server = "127.0.0.1,14330";
        public const string Login = "tabaco";
        public const string Password = "tabaco";

        /// <summary>
        /// Base address of the INCM and router program. NewConfiguredCompany adds /incm, /router
        /// and their /auth paths to it.
        /// </summary>
        public const string Services = "http://127.0.0.1:18081";
        // DataMuda_v2 of a company that still sends version 1 messages
        public const string V1 = "2099-01-01";
        public const string IncmClient = "incm";
        public const string IncmSecret = "incm-secret";
        public const string RouterClient = "router";
        public const string RouterSecret = "router-secret";
        /// <summary>
        /// Given to IncmRouterStandIn as --incm-token when it starts.
        /// </summary>
        public const string IncmFixedToken = "INCM-FIXED-TOKEN";

        /// <summary>
        /// Found when the class is first used, by walking up from the test binaries.
        /// </summary>
        public static readonly string Root = FindRoot();
        private readonly Process mSqlServer;
        private readonly Process mServices;
        /// <summary>
        /// Static, so ServicesOutput reads the same text from any test. It is never cleared, so it
        /// holds the lines of every test in the run.
        /// </summary>
        private static readonly StringBuilder mServicesOutput = new StringBuilder();

        public StandIns()
        {
            // The SQL Server program's output goes to a builder that nothing reads. Redirected
            // output still has to be read so the child does not block once the pipe fills.
            mSqlServer = Start("SqlServerStandIn", "--port 14330", 14330, new StringBuilder());
            mServices = Start("IncmRouterStandIn", "--port 18081 --ui-credit 100 --token-lifetime 2 --incm-token " + IncmFixedToken, 18081, mServicesOutput);
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "db", "schema.sql"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        private static Process Start(string name, string args, int port, StringBuilder output)
        {
            // With BaseDirectory ".../bin/Debug/net10.0/", the parent folder gives "Debug", so the
            // program's DLL is taken from the same build configuration.
            string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).Parent.Name;
            string dll = Path.Combine(Root, "stubs", name, "bin", configuration, "net10.0", name + ".dll");
            Process p = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" {1}", dll, args)) { UseShellExecute = false, RedirectStandardOutput = true });
            // OutputDataReceived is raised on another thread, so each append takes the same lock
            // that ServicesOutput reads under.
            p.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            // Tries to connect to the port up to 100 times, 200 ms apart (about 20 seconds), and
            // returns as soon as a connection opens.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return p;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
            throw new InvalidOperationException(name + " did not start");
        }

        // What the INCM and router stand-in wrote: a line for each request with its answer's status
        public static string ServicesOutput
        {
            get { lock (mServicesOutput) return mServicesOutput.ToString(); }
        }

        public static string ConnectionString(string database)
        {
            // Every helper builds its connection string here, with the fixed Server, Login and
            // Password and only the database changing.
            return CalvaFenCommon.MainMod.ConnStrManual(Server, database, Login, Password);
        }

        // A new company database from db/schema.sql
        public static string NewCompany()
        {
            // The name is "TabacoTeste" plus 8 hex digits from a new GUID; ServiceTests uses the
            // last 4 of them.
            string db = "TabacoTeste" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Execute("master", "Create Database " + db);
            // GO lines are removed because GO is a batch separator for SQL tools, not T-SQL; the
            // rest of the schema runs as one batch.
            string schema = string.Join("\n", File.ReadAllLines(Path.Combine(Root, "db", "schema.sql")).Where(l => l.Trim().ToUpper() != "GO"));
            Execute(db, schema);
            return db;
        }

        // A company whose Tbc_Config points at the INCM and router stand-in, with its secrets
        // stored encrypted as CSSL.Decrypt reads them
        public static string NewConfiguredCompany(string incmSecret = IncmSecret, string contribuinte = "500000000")
        {
            string db = NewCompany();
            Execute(db, "Insert Into ParamGeral (ContribuinteEmpresa) Values (@p0)", contribuinte);
            // @p6, the router service address, is written to both DentsuEnderecoServico and
            // DentsuEnderecoServicoRouter. Both tokens start empty.
            Execute(db, "Insert Into Tbc_Config (INCMIdentificacao, INCMChave, INCMEnderecoServico, INCMEnderecoAutentica, INCMToken, " +
                "DentsuIdentificacao, DentsuChave, DentsuEnderecoServico, DentsuEnderecoAutentica, DentsuToken, DentsuEnderecoServicoRouter) " +
                "Values (@p0, @p1, @p2, @p3, '', @p4, @p5, @p6, @p7, '', @p6)",
                IncmClient, Encrypt(incmSecret), Services + "/incm", Services + "/incm/auth",
                RouterClient, Encrypt(RouterSecret), Services + "/router", Services + "/router/auth");
            return db;
        }

        public static string Encrypt(string secret)
        {
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                // The AES key is the SHA-256 hash of MainMod.bEnc, 32 bytes, so AES-256 is used
                // with the .NET defaults of CBC mode and PKCS7 padding.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(CalvaFenCommon.MainMod.bEnc));
                byte[] plain = Encoding.UTF8.GetBytes(secret);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                // The random 16-byte IV goes in front of the ciphertext. For example,
                // "incm-secret" is 11 bytes, which pads to a 16-byte block, giving 32 bytes and 44
                // Base64 characters.
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        // Starts the service's timer and waits until that many rows meet the condition
        public static void RunUntil(Empresa empresa, string database, string condition, int rows = 1)
        {
            // The parameterless RefreshConfig starts the timer; the finally block stops it even if
            // waiting throws.
            empresa.RefreshConfig();
            try
            {
                WaitFor(database, condition, rows);
            }
            finally
            {
                empresa.StopProcesses();
            }
        }

        public static void WaitFor(string database, string condition, int rows = 1)
        {
            // Polls for up to about 20 seconds and then returns without failing, so the caller's
            // assertions report a timeout. The condition is a "Table Where …" text that Count
            // appends after "From".
            for (int i = 0; i < 100 && Count(database, condition) < rows; i++) Thread.Sleep(200);
        }

        // One of the timer's ProcessaRegisto_* calls, on a connection of its own
        public static void Processa(Empresa empresa, string database, Func<SqlConnection, bool> call)
        {
            // Unlike RunUntil, this uses RefreshConfig(false) and never calls StopProcesses. The
            // call's bool result is ignored.
            empresa.RefreshConfig(false);
            using (SqlConnection conn = new SqlConnection(ConnectionString(database)))
            {
                conn.Open();
                call(conn);
            }
        }

        public static int LastRow(string database, string table)
        {
            // Used straight after an insert, so the table has a row; on an empty table Max gives
            // DBNull and the int cast throws.
            return (int)Scalar(database, "Select Max(NumRegisto) From " + table);
        }

        public static int InsertReo(string database, string cliente, string taxN)
        {
            // taxN (@p1) is written as both VAT_N and TAX_N.
            Execute(database, "Insert Into Tbc_RegistosEO (Estado, Evento, Code, EO_Cliente, EO_Profile, EO_Name1, EO_Address, EO_CountryReg, " +
                "EO_Email, VAT_R, VAT_N, TAX_N, EO_ExciseNumber1, OtherEOID_R, Reg_3RD) " +
                "Values ('P', 'REO', NEWID(), @p0, '1;2', 'Tabacaria Teste', 'Rua Direita 1', 'PT', 'eo@teste.pt', 1, @p1, @p1, 0, 0, 0)", cliente, taxN);
            return LastRow(database, "Tbc_RegistosEO");
        }

        // An economic operator registered through the service: REO, then IEO once the ERP sets the row to E
        public static string RegisterOperator(string database, string cliente)
        {
            Empresa empresa = NewEmpresa(database, false, V1);
            // Random.Next excludes its upper bound, so the number always has 9 digits, from
            // 100000000 to 999999998.
            int row = InsertReo(database, cliente, new Random().Next(100000000, 999999999).ToString());
            Processa(empresa, database, conn => empresa.ProcessaRegisto_RegistosEO(conn, row));
            Execute(database, "Update Tbc_RegistosEO Set Estado='E' Where NumRegisto=@p0", row);
            Processa(empresa, database, conn => empresa.ProcessaRegisto_RegistosEO(conn, row));
            // Gives the EO_ID that the answers stored on the row.
            return (string)Scalar(database, "Select EO_ID From Tbc_RegistosEO Where NumRegisto=@p0", row);
        }

        public static int InsertFacility(string db, string cliente, string evento, string fId, string code = null)
        {
            // IsNull(@p2, NEWID()) gives each row a new Code unless the caller passes one. The
            // (object) cast lets DBNull.Value stand in the ?? expression next to a string.
            Execute(db, "Insert Into Tbc_RegistosInst (Estado, Evento, Code, EO_Cliente, F_ID, GLN, F_Address, F_StreetNumber, F_PostalCode, " +
                "F_City, F_Country, F_Type, F_Type_Other, F_Status, F_ExciseNumber1, OtherFID_R, TipoRegisto, PrevFID_B) " +
                "Values ('P', @p0, IsNull(@p2, NEWID()), @p3, @p1, '', 'Rua do Armazém', '10', '1000-001', 'Lisboa', 'PT', 1, '', 1, 0, 0, 'Instalação', 0)",
                evento, fId, (object)code ?? DBNull.Value, cliente);
            return LastRow(db, "Tbc_RegistosInst");
        }

        // The company's own operator and its facility (EO_Cliente ''), which the movements are sent for
        public static string[] RegisterCompany(string db)
        {
            string eoId = RegisterOperator(db, "");
            int rfa = InsertFacility(db, "", "RFA", "");
            Empresa empresa = NewEmpresa(db, false, V1);
            Processa(empresa, db, conn => empresa.ProcessaRegisto_RegistosInst(conn, rfa));
            // The facility's F_ID is read without checking Status; if the RFA failed, this element
            // is null.
            return new[] { eoId, (string)Scalar(db, "Select F_ID From Tbc_RegistosInst Where NumRegisto=@p0", rfa) };
        }

        private static int Count(string database, string condition)
        {
            // The condition is appended as SQL text, not as a parameter.
            return (int)Scalar(database, "Select Count(*) From " + condition);
        }

        public static int Execute(string database, string sql, params object[] values)
        {
            return (int)Run(database, sql, values, cmd => cmd.ExecuteNonQuery());
        }

        public static object Scalar(string database, string sql, params object[] values)
        {
            return Run(database, sql, values, cmd => cmd.ExecuteScalar());
        }

        private static object Run(string database, string sql, object[] values, Func<SqlCommand, object> run)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString(database)))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                // Values are bound in order as @p0, @p1 and so on, so a placeholder can appear
                // twice in the SQL, as @p1 does in InsertReo.
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                conn.Open();
                return run(cmd);
            }
        }

        /// <summary>
        /// The default dataMuda_v2, "2019-05-20", comes before the test documents, so the company
        /// sends version 2; pass V1 for version 1.
        /// </summary>
        public static Empresa NewEmpresa(string database, bool writeLog = false, string dataMuda_v2 = "2019-05-20")
        {
            return new Empresa(Server, database, Login, Password, writeLog, dataMuda_v2);
        }

        public void Dispose()
        {
            // Called by xUnit once every test in the collection has finished.
            mSqlServer.Kill();
            mServices.Kill();
        }
    }

    [CollectionDefinition("StandIns")]
    public class StandInsCollection : ICollectionFixture<StandIns>
    {
    }
}
