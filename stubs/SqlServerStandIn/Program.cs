// SQL Server stand-in (not SQL Server): a small TDS server on 127.0.0.1 for the service's
// SqlClient and FreeTDS's tsql. Each database is a schema of one PostgreSQL database, where
// the translated statements run.
//   dotnet run --project stubs/SqlServerStandIn -- [--port 1433] [--login tabaco] [--password tabaco]
//       [--postgres "Host=127.0.0.1;Username=tabaco;Password=tabaco;Database=tabaco_tds"]
using System.Net;
using System.Net.Sockets;
using Npgsql;

namespace SqlServerStandIn;

public sealed class Settings
{
    public int Port = 1433;
    public string Login = "tabaco";
    public string Password = "tabaco";
    public string Postgres = "Host=127.0.0.1;Username=tabaco;Password=tabaco;Database=tabaco_tds";
}

public static class Program
{
    // What T-SQL has and PostgreSQL lacks, in the schema every search_path ends with.
    private const string Setup = """
        CREATE SCHEMA IF NOT EXISTS master;
        CREATE SCHEMA IF NOT EXISTS tempdb;
        CREATE OR REPLACE FUNCTION public.getdate() RETURNS timestamp(3) LANGUAGE sql STABLE AS 'SELECT localtimestamp(3)';
        CREATE OR REPLACE FUNCTION public.newid() RETURNS varchar LANGUAGE sql VOLATILE AS 'SELECT upper(gen_random_uuid()::text)';
        CREATE OR REPLACE FUNCTION public.charindex(text, text) RETURNS integer LANGUAGE sql IMMUTABLE
            AS 'SELECT CASE WHEN $1 = '''' THEN 0 ELSE strpos($2, $1) END';
        CREATE OR REPLACE FUNCTION public.textplus(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
        DO $$ BEGIN
            CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = public.textplus);
        EXCEPTION WHEN duplicate_function THEN NULL; END $$;
        """;

    public static void Main(string[] args)
    {
        var settings = new Settings();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": settings.Port = int.Parse(args[i + 1]); break;
                case "--login": settings.Login = args[i + 1]; break;
                case "--password": settings.Password = args[i + 1]; break;
                case "--postgres": settings.Postgres = args[i + 1]; break;
                default: throw new ArgumentException("unknown option " + args[i]);
            }
        }
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

        using (var pg = new NpgsqlConnection(settings.Postgres))
        {
            pg.Open();
            using var cmd = new NpgsqlCommand(Setup, pg);
            cmd.ExecuteNonQuery();
        }

        var listener = new TcpListener(IPAddress.Loopback, settings.Port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{settings.Port}");
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new TdsSession(client, settings).Run()) { IsBackground = true }.Start();
        }
    }
}
