// Stand-in for the hosted telephony platform: started as
// dotnet run --project stubs/Platform -- --urls http://127.0.0.1:5080 [seed.json]
using System.Linq;
using Platform;

PlatformServer.Create(args, args.FirstOrDefault(a => a.EndsWith(".json"))).Run();
