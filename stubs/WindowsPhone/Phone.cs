// Stands in for the Windows Phone itself: loads the app, runs its lifetime and its single UI loop,
// prints the screen as plain text and reads the user's typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace WindowsPhone
{
    internal interface IClickable
    {
        void Press();
    }

    public static class Phone
    {
        internal static TextWriter Out = Console.Out;
        private const string Help = "commands: pivot HEADER | type NAME TEXT | click NAME | tap N | wait SECONDS | back";
        private const string Divider = "----------------------------------------";

        /// <summary>WindowsPhone &lt;path to galdeRel.dll&gt; [isolated-storage folder]</summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: WindowsPhone <app.dll> [isolated-storage folder]");
                return 2;
            }
            var folder = args.Length > 1 ? args[1] : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), "IsolatedStore");
            return Run(args[0], folder, Console.In, Console.Out);
        }

        /// <summary>Runs the app until Back, the end of the input, or an unhandled exception ends it (exit code 1).</summary>
        public static int Run(string appPath, string folder, TextReader input, TextWriter output)
        {
            Out = output;
            Directory.CreateDirectory(folder);
            IsolatedStorageSettings.Folder = folder;
            Dispatcher.Main = new Dispatcher();
            var assembly = Assembly.LoadFrom(appPath);
            var app = (Application)Activator.CreateInstance(assembly.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
            var service = app.ApplicationLifetimeObjects.OfType<PhoneApplicationService>().FirstOrDefault();
            var manifest = XElement.Load(assembly.GetManifestResourceStream("WMAppManifest.xml"));
            var start = manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value;
            var pageClass = Xaml.Read(new Uri($"/{assembly.GetName().Name};component/{start}", UriKind.Relative)).Attribute(Xaml.X + "Class").Value;
            PhoneApplicationPage page = null;
            if (!Step(app, () =>
            {
                // Only Launching and Closing are raised here; the app is never deactivated,
                // tombstoned or reactivated, as it would be on a phone when the user leaves it and
                // comes back.
                service?.RaiseLaunching();
                page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(pageClass));
                PhoneApplicationFrame.Current.Navigate(page);
            }))
                return 1;
            Out.WriteLine(Help + "\n" + Divider);
            Screen(page);
            // Back on the start page ends the app, as on a phone, but there is no back stack and
            // no second page in this stub.
            for (string line; (line = input.ReadLine()?.Trim()) != null && line != "back";)
            {
                Out.WriteLine(Divider + "\n> " + line);
                Action command;
                try
                {
                    command = Command(page, line.Split(' ', 2)[0], line.Contains(' ') ? line.Split(' ', 2)[1] : "");
                }
                catch (Exception)
                {
                    command = null;
                }
                if (command == null)
                {
                    Out.WriteLine("?? nothing to do; " + Help);
                    continue;
                }
                if (!Step(app, command))
                    return 1;
                Screen(page);
            }
            return Step(app, () =>
            {
                page.OnNavigatedFrom(new NavigationEventArgs());
                service?.RaiseClosing();
            }) ? 0 : 1;
        }

        /// <summary>Runs the action and the UI loop; an exception the app lets escape ends it unless a handler marks it handled.</summary>
        private static bool Step(Application app, Action action)
        {
            try
            {
                action();
                // Queued BeginInvoke actions and due timers run only here, once per step, and not
                // as time passes; between commands, timers advance only through the wait command.
                Dispatcher.Main.Pump();
                return true;
            }
            catch (Exception e)
            {
                var exception = (e as TargetInvocationException)?.InnerException ?? e;
                // The handler gets no exception object here, and a handled exception still
                // abandons the rest of the step's action and skips its pump.
                if (app.RaiseUnhandledException())
                    return true;
                Out.WriteLine($"** the app has ended: {exception.GetType().Name}: {exception.Message}");
                return false;
            }
        }

        /// <summary>What a typed command does in the app, or null when it points at nothing.</summary>
        private static Action Command(PhoneApplicationPage page, string verb, string argument)
        {
            switch (verb)
            {
                case "pivot":
                    var pivot = Visible(page).OfType<Pivot>().First();
                    var item = pivot.Items.OfType<PivotItem>().First(i => Equals(i.Header, argument));
                    return () => pivot.SelectedItem = item;
                case "type":
                    var box = Visible(page).OfType<TextBox>().First(b => b.Name == argument.Split(' ')[0]);
                    return () => box.Text = argument.Contains(' ') ? argument.Split(' ', 2)[1] : "";
                case "click":
                    var clickable = Visible(page).OfType<Button>().FirstOrDefault(b => b.Name == argument) as IClickable
                        ?? page.ApplicationBar.Buttons.Concat(page.ApplicationBar.MenuItems).First(b => b.Text == argument);
                    return clickable.Press;
                case "tap":
                    var list = Visible(page).OfType<ListBox>().First();
                    var index = int.Parse(argument) - 1;
                    var card = Visible((UIElement)list.ItemContainerGenerator.ContainerFromIndex(index)).OfType<TextBlock>().First();
                    return () =>
                    {
                        list.SelectedItem = list.Items[index];
                        card.RaiseTap(new GestureEventArgs());
                    };
                case "wait":
                    var until = Dispatcher.Clock.Elapsed + TimeSpan.FromSeconds(double.Parse(argument));
                    return () =>
                    {
                        while (Dispatcher.Clock.Elapsed < until)
                        {
                            Dispatcher.Main.Pump();
                            Thread.Sleep(20);
                        }
                    };
                default:
                    return null;
            }
        }

        /// <summary>What is on the screen: of a pivot, only its current item.</summary>
        private static IEnumerable<UIElement> Visible(UIElement element) =>
            (element is Pivot pivot ? new[] { (UIElement)pivot.SelectedItem } : element.VisualChildren).SelectMany(Visible).Prepend(element);

        private static void Screen(PhoneApplicationPage page)
        {
            Print(page);
            Out.WriteLine("app bar: " + string.Join(" ", page.ApplicationBar.Buttons.Select(b => $"[{b.Text}]"))
                + "   menu: " + string.Join(" ", page.ApplicationBar.MenuItems.Select(m => $"[{m.Text}]")));
        }

        private static void Print(UIElement element)
        {
            switch (element)
            {
                case Pivot pivot:
                    Out.WriteLine(pivot.Title);
                    Out.WriteLine(string.Join("  ", pivot.Items.OfType<PivotItem>().Select(i => i == pivot.SelectedItem ? $"[{i.Header}]" : $"{i.Header}")));
                    Print((UIElement)pivot.SelectedItem);
                    break;
                case ListBox list:
                    for (int i = 0; i < list.Items.Count; i++)
                    {
                        var card = Visible((UIElement)list.ItemContainerGenerator.ContainerFromIndex(i)).ToList();
                        Out.WriteLine($"{(list.Items[i] == list.SelectedItem ? ">" : " ")} {i + 1}. "
                            + string.Join(" | ", card.OfType<TextBlock>().Select(t => t.Text))
                            + string.Concat(card.OfType<Rectangle>().Select(r => $"  {r.Name}={r.Height}")));
                    }
                    if (list.Items.Count == 0)
                        Out.WriteLine("  (empty list)");
                    break;
                case TextBlock text:
                    Out.WriteLine(text.Name == null ? text.Text : $"{text.Name}: {text.Text}");
                    break;
                case TextBox box:
                    Out.WriteLine($"{box.Name}: [{box.Text}]");
                    break;
                case Button button:
                    Out.WriteLine($"<{button.Name}: {button.Content}>");
                    break;
                default:
                    foreach (var child in element.VisualChildren)
                        Print(child);
                    break;
            }
        }
    }
}
