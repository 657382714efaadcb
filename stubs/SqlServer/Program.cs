// Stand-in for SQL Server, for development and tests where no SQL Server can run.
// Usage: dotnet run --project stubs/SqlServer -- [--port N] schema.sql [data.sql ...]
// Runs the scripts in order (the schema first; batches split on GO lines) on an in-memory
// SQLite database, then listens on 127.0.0.1:N (1433 unless --port is given; 0 picks a free
// port) until stopped. Connect with:
// Server=127.0.0.1,N;Database=MP_STATS;User Id=sa;Password=x;Encrypt=False;TrustServerCertificate=True

namespace SqlServerStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 1433;
            var scripts = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i]);
                }
                else if (args[i].StartsWith("--port="))
                {
                    port = int.Parse(args[i]["--port=".Length..]);
                }
                else
                {
                    scripts.Add(args[i]);
                }
            }
            try
            {
                using var server = new TdsServer(port, scripts.ToArray());
                Console.WriteLine($"listening on 127.0.0.1:{server.Port}");
                Thread.Sleep(Timeout.Infinite);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
