// Stand-in for SQL Server (see TdsServer.cs). Start: dotnet run --project stubs/SqlServerStandIn -- PORT DATABASE_FILE
using LANDANIX.Module.Dashboard.SqlServerStandIn;

if (args.Length != 2 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: SqlServerStandIn PORT DATABASE_FILE");
    return 2;
}
using var server = new TdsServer(port, args[1]);
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{server.Port}, database {args[1]}");
await Task.Delay(Timeout.Infinite);
return 0;
