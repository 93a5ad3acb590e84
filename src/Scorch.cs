// The driver's return value becomes the process exit code.
return Scorch.Cli.CommandLineDriver.Run(args);
