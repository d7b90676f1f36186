// Starts the SynoTix web service stand-in where --urls says.
SynoTixServer.Server.Build(args, Console.Out).Run();
