// Stand-in for the LightningFront screen shell: builds the fries agent for a screen as the shell would (its settings
// from Par/<screen>/), prints the windows it is handed as text whenever what they show changes, and turns typed
// commands into the agent's inputs.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Brarovo.Common.Config;
using Brarovo.Front.Api.IxleMex.Common.Enums;
using Brarovo.Front.Api.IxleMex.Common.Helpers;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;
using ExceptionSettings = Brarovo.Front.Api.IxleMex.Common.Models.ExceptionSettings;
using Brarovo.Front.Api.IxleMex.Common.Models.Settings.BaseSettings;
using Brarovo.Front.Api.Lightning.Domain.Helpers;
using Fries.Domain.BussinesLogic;
using Fries.Domain.BussinesLogic.Entities;
using Fries.Domain.BussinesLogic.Inputs;
using Fries.Domain.Interfaces;
using Fries.Domain.LoadingStatus;
using Fries.Domain.Logging;
using LoadingStatus.Checker;

namespace LightningFront
{
    public static class Program
    {
        private const string Usage = "commands: key KEY (a key of the screen's InputDevicesSettings) | serve N (order N of the last window) | close (the old-orders message) | quit";
        private static readonly object printLock = new object();
        private static string lastPrinted;
        private static Window lastWindow;

        /// <summary>The shell's own error texts, from the ExceptionSettings section of the screen's settings file.</summary>
        public class ShellSettings
        {
            public ExceptionSettings ExceptionSettings { get; set; } = new ExceptionSettings();
        }

        public static int Main(string[] args)
        {
            var screen = args.Length > 0 ? args[0] : "Fries";
            var log = new BussinesFriesLog();
            var configs = new Configs(screen);
            var shellSettings = new ShellSettings();
            var settingsFile = Path.Combine(Config.PathToPar, screen, FrontConfig.DefaultSettingsFile);
            if (File.Exists(settingsFile))
                SettingsReader.Read(settingsFile, shellSettings);

            var checker = new ComponentChecker<IComponentDefinitionState>();
            checker.BuildDefinitions(screen, configs, log.CurrentLogger);
            var agent = new LightningBussinesLogic(checker, log, configs, new ErrorParser(shellSettings.ExceptionSettings));
            agent.Event += (window, modal) => Print(window as Window);
            Console.WriteLine($"LightningFront stand-in, screen {screen}, settings {settingsFile}");
            Console.WriteLine(Usage);
            agent.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") break;
                try
                {
                    if (words[0] == "key" && words.Length > 1)
                        agent.Send(new KeyPressed(words[1]));
                    else if (words[0] == "serve" && words.Length > 1)
                        agent.Send(new OrderSelected(lastWindow.Orders[int.Parse(words[1]) - 1].Id));
                    else if (words[0] == "close")
                        agent.Send(new OldOrdersErrorClosed());
                    else
                        Console.WriteLine(Usage);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            agent.Send(new GraphicClosing());
            return 0;
        }

        private static void Print(Window window)
        {
            if (window == null) return;
            var text = new StringBuilder();
            if (window.Error.HasError)
                text.AppendLine($"ERROR: {window.Error.ErrorMessage} (attempt {window.Error.TryCount} of {window.Error.MaxAttempts})");
            if (window.ShowWarning)
                text.AppendLine($"WARNING: {window.WarningMessage}");
            if (window.ShowingErrorWithTimer)
                text.AppendLine($"MESSAGE (close): {window.MessageErrorWithTimer}");
            foreach (var status in window.PluginStatus?.ComponentStatuses ?? new())
                text.AppendLine($"status: {status.Name}: {status.Text} {string.Join("; ", status.Messages ?? new string[0])}");
            foreach (var level in window.FriesLevels ?? new FriesLevel[0])
                text.AppendLine($"fries {level.Name}: {level.MinVal}-{level.MaxVal}");
            if (window.CookingLevel != null)
                text.AppendLine($"baskets: {window.CookingLevel.BasketsQuantity} {(CookingLevelsEnum)window.CookingLevel.DegreePrepared}");
            foreach (var interval in (window.PrevHourIntervals ?? new()).Concat(new[] { window.CurrentInterval }).Concat(window.NextHourIntervals ?? new()).Where(i => i != null))
                text.AppendLine($"{(interval == window.CurrentInterval ? "> " : "  ")}{interval.Interval}: planned {interval.PlannedNumber}, actual {interval.ActualNumber} {interval.Percentage}");
            var number = 0;
            foreach (var order in window.Orders ?? new Order[0])
                text.AppendLine($"order {++number}: {order.Number} {order.OrderTime:HH:mm} {string.Join(", ", order.Positions.Select(p => $"{p.Count} {p.Name} {p.Modifier}".TrimEnd()))}");
            foreach (var total in window.TotalPositions ?? new Position[0])
                text.AppendLine($"total: {total.Count} {total.Name} {total.Modifier}".TrimEnd());

            lock (printLock)
            {
                lastWindow = window;
                if (text.ToString() == lastPrinted) return;
                lastPrinted = text.ToString();
                Console.WriteLine($"--- window {DateTime.Now:HH:mm:ss}");
                Console.Write(lastPrinted);
            }
        }
    }
}
