// Stand-in for the central server: starts the hub of ServerApp on 127.0.0.1 with the port of appsettings.json.
Server.ServerApp.Build(args).Run();
