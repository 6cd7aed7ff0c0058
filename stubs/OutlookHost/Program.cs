// Stand-in for Outlook with the add-in loaded, driven from standard input: each line is what a user does in
// Outlook; after each the host prints the mail body, the task panes and whatever the add-in logged.
//   new | explorer | inline | to <addresses> | cc <addresses> | subject <text> | type <text> | lannolia | send | save |
//   close | windows | state | quit
// Usage: OutlookHost.exe [server-url]   (without an address the Lannolia server replacement runs in-process)
using System;
using System.Linq;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.Stubs.OutlookHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            using (var host = AddInHost.Start(args.FirstOrDefault()))
            {
                Console.WriteLine($"Outlook stand-in started; Lannolia server at {host.ServerUrl}");
                PrintLog(host);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var command = line.Trim();
                    if (command.Length == 0)
                    {
                        continue;
                    }

                    Console.WriteLine("> " + command);
                    if (command == "quit")
                    {
                        break;
                    }

                    try
                    {
                        Run(host, command);
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine($"host: '{command}' failed: {exception.GetType().Name}: {exception.Message}");
                    }

                    // State and log print after every non-empty command other than quit, even one
                    // that threw or was unknown, so the output still shows what the add-in did
                    // after a failure.
                    PrintState(host);
                    PrintLog(host);
                }

                host.Quit();
                PrintLog(host);
                Console.WriteLine("Outlook stand-in closed");
            }

            return 0;
        }

        private static void Run(AddInHost host, string command)
        {
            var space = command.IndexOf(' ');
            var verb = space < 0 ? command : command.Substring(0, space);
            var text = space < 0 ? string.Empty : command.Substring(space + 1);
            switch (verb)
            {
                case "new":
                    host.NewMailWindow();
                    break;
                case "explorer":
                    host.Outlook.OpenExplorer();
                    break;
                case "inline":
                    host.NewInlineResponse();
                    break;
                case "to":
                    host.ActiveMail.To = text;
                    break;
                case "cc":
                    host.ActiveMail.CC = text;
                    break;
                case "subject":
                    host.ActiveMail.Subject = text;
                    break;
                case "type":
                    host.ActiveDocument.Application.Selection.TypeText(text);
                    break;
                case "lannolia":
                    host.PressButton();
                    break;
                case "send":
                    host.ActiveMail.Send();
                    break;
                case "save":
                    host.ActiveMail.Save();
                    break;
                case "close":
                    if (host.ActiveWindow != null)
                    {
                        host.ActiveWindow.CloseWindow(true);
                    }
                    else
                    {
                        ((Microsoft.Office.Interop.Outlook.ExplorerStandIn)host.Outlook.ActiveExplorer()).CloseInlineResponse(true);
                    }

                    break;
                case "windows":
                case "state":
                    break;
                default:
                    Console.WriteLine("host: commands are new, explorer, inline, to, cc, subject, type, lannolia, send, save, close, windows, state, quit");
                    break;
            }
        }

        private static void PrintState(AddInHost host)
        {
            var windows = host.Outlook.Inspectors.Cast<Microsoft.Office.Interop.Outlook.InspectorStandIn>().ToList();
            Console.WriteLine($"windows: {windows.Count} open, {host.Outlook.Drafts.Count} drafts, {host.Outlook.SentItems.Count} sent; add-in wrappers: {host.AddIn.InspectorWrappers.Count}");
            // The mail is shown only while a mail window is active or the explorer holds an inline
            // response, so after close or explorer only the panes are listed.
            var mail = host.ActiveWindow != null || ((Microsoft.Office.Interop.Outlook.ExplorerStandIn)host.Outlook.ActiveExplorer()).ActiveInlineResponse != null ? host.ActiveMail : null;
            if (mail != null)
            {
                Console.WriteLine($"mail: to '{mail.To}' cc '{mail.CC}' subject '{mail.Subject}'");
                Console.WriteLine("body: " + host.ActiveDocument.Render());
                Console.WriteLine(host.Ribbon == null ? "ribbon: no Lannolia button" : $"ribbon {host.Ribbon}: '{host.ButtonLabel}' {(host.ButtonEnabled ? "enabled" : "disabled")}");
            }

            foreach (var pane in host.Factory.Panes.Panes)
            {
                Console.WriteLine($"pane: '{pane.Title}' {(pane.Visible ? "visible" : "hidden")} width {pane.Width} holding {pane.Control?.GetType().Name}");
            }
        }

        private static void PrintLog(AddInHost host)
        {
            foreach (var line in host.NewLogLines())
            {
                Console.WriteLine("add-in log: " + line);
            }
        }
    }
}
