using System;
using System.Reflection;
using Microsoft.Deployment.WindowsInstaller;
using SelveVik.Installer.AD.Connector.CustomActions;

namespace Example
{
    /// <summary>
    /// Does the host's part: Example.exe ACTION "key=value;..." calls the custom action ACTION with
    /// a Session on standard output, then prints the ActionResult. Exit code 0 only for Success.
    /// Example.exe GetServiceStatus NAME prints the service's status.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The library's public query, for a caller outside the installer: throws when the
            // service is not installed.
            if (args[0] == nameof(SystemHelper.GetServiceStatus))
            {
                Console.WriteLine(SystemHelper.GetServiceStatus(args[1]));
                return 0;
            }

            var action = typeof(CustomActions).GetMethod(args[0], BindingFlags.Public | BindingFlags.Static);
            if (action == null || action.GetCustomAttribute<CustomActionAttribute>() == null)
            {
                Console.Error.WriteLine($"No custom action named {args[0]}");
                return 2;
            }

            var session = new Session(args.Length > 1 ? args[1] : "", Console.Out);
            ActionResult result;
            try
            {
                result = (ActionResult)action.Invoke(null, new object[] { session });
            }
            catch (TargetInvocationException ex)
            {
                // Windows Installer reports an action that throws as failed.
                Console.WriteLine($"{args[0]} threw {ex.InnerException}");
                result = ActionResult.Failure;
            }

            Console.WriteLine($"ActionResult: {result}");
            return result == ActionResult.Success ? 0 : 1;
        }
    }
}
