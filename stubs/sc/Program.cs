// Stand-in for Windows' service control program (sc), for MaPSetup's application-server steps.
// It keeps the services where Windows does and AsInstalace reads them, in the registry under
// HKLM\SYSTEM\CurrentControlSet\services\NAME (on Mono, in Mono's registry files), and answers
// with sc's exit codes. It runs no service: start and stop only check that the service exists.
using System;
using Microsoft.Win32;

static class Program
{
    const string ServicesKey = @"SYSTEM\CurrentControlSet\services";
    const int ServiceDoesNotExist = 1060;
    const int ServiceExists = 1073;
    const int InvalidCommandLine = 1639;

    static int Main(string[] args)
    {
        // Windows always has the services key; the stand-in makes sure it exists.
        using (RegistryKey services = Registry.LocalMachine.CreateSubKey(ServicesKey))
        {
            if (args.Length < 2)
            {
                Console.WriteLine("DESCRIPTION: SC is a command line program used for communicating with the Service Control Manager and services.");
                Console.WriteLine("USAGE: sc create|description|start|stop|delete|triggerinfo [service name] [options]");
                return args.Length == 0 ? 0 : InvalidCommandLine;
            }

            string command = args[0].ToLowerInvariant();
            string name = args[1];
            if (command == "create")
                return Create(services, name, args);

            using (RegistryKey service = services.OpenSubKey(name, true))
            {
                if (service == null)
                {
                    Console.WriteLine("[SC] OpenService FAILED 1060:");
                    Console.WriteLine();
                    Console.WriteLine("The specified service does not exist as an installed service.");
                    return ServiceDoesNotExist;
                }

                switch (command)
                {
                    case "description":
                        service.SetValue("Description", args.Length > 2 ? args[2] : "");
                        Console.WriteLine("[SC] ChangeServiceConfig2 SUCCESS");
                        return 0;
                    case "triggerinfo":
                        service.SetValue("TriggerInfo", string.Join(" ", args, 2, args.Length - 2));
                        Console.WriteLine("[SC] ChangeServiceConfig2 SUCCESS");
                        return 0;
                    // Windows' sc asks the Service Control Manager to start or stop the service
                    // and reports its state; this stub runs nothing and only prints the name once
                    // the service key exists.
                    case "start":
                    case "stop":
                        Console.WriteLine("SERVICE_NAME: " + name);
                        return 0;
                    case "delete":
                        service.Close();
                        services.DeleteSubKeyTree(name);
                        Console.WriteLine("[SC] DeleteService SUCCESS");
                        return 0;
                    default:
                        Console.WriteLine("[SC] Unknown command " + args[0]);
                        return InvalidCommandLine;
                }
            }
        }
    }

    /// <summary>
    /// sc create NAME binPath= PATH [start= auto|demand]: options are "name=" followed by the value.
    /// </summary>
    static int Create(RegistryKey services, string name, string[] args)
    {
        string binPath = null;
        string start = "demand";
        for (int i = 2; i + 1 < args.Length; i += 2)
        {
            if (args[i].Equals("binPath=", StringComparison.OrdinalIgnoreCase)) binPath = args[i + 1];
            else if (args[i].Equals("start=", StringComparison.OrdinalIgnoreCase)) start = args[i + 1].ToLowerInvariant();
        }
        if (string.IsNullOrEmpty(binPath))
        {
            Console.WriteLine("[SC] CreateService: binPath= is missing");
            return InvalidCommandLine;
        }

        using (RegistryKey existing = services.OpenSubKey(name))
        {
            if (existing != null)
            {
                Console.WriteLine("[SC] CreateService FAILED 1073:");
                Console.WriteLine();
                Console.WriteLine("The specified service already exists.");
                return ServiceExists;
            }
        }

        using (RegistryKey service = services.CreateSubKey(name))
        {
            service.SetValue("ImagePath", binPath);
            service.SetValue("Start", start == "auto" ? 2 : 3, RegistryValueKind.DWord);
            service.SetValue("Type", 16, RegistryValueKind.DWord);
        }
        Console.WriteLine("[SC] CreateService SUCCESS");
        return 0;
    }
}
