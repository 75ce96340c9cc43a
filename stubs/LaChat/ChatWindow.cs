// Stands in for the maker's LaChat library: its chat window (addressee, conversation, message line).
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LaChat
{
    internal class ChatWindow : Window
    {
        private readonly ChatLogicController controller;
        private readonly ComboBox cmbxTo = new ComboBox() { IsEditable = true, Margin = new Thickness(4) };
        private readonly Label lblTo = new Label();
        private readonly TextBox txbLog = new TextBox()
        {
            IsReadOnly = true, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        private readonly TextBox txbText = new TextBox() { Margin = new Thickness(4) };
        private readonly Button btnSend = new Button() { Margin = new Thickness(4), MinWidth = 70 };
        private bool closing;

        public ChatWindow(ChatLogicController controller, int width, int height)
        {
            this.controller = controller;
            Width = width;
            Height = height;
            cmbxTo.DisplayMemberPath = "Value";

            DockPanel top = new DockPanel();
            DockPanel.SetDock(lblTo, Dock.Left);
            top.Children.Add(lblTo);
            top.Children.Add(cmbxTo);
            DockPanel bottom = new DockPanel();
            DockPanel.SetDock(btnSend, Dock.Right);
            bottom.Children.Add(btnSend);
            bottom.Children.Add(txbText);
            DockPanel main = new DockPanel();
            DockPanel.SetDock(top, Dock.Top);
            DockPanel.SetDock(bottom, Dock.Bottom);
            main.Children.Add(top);
            main.Children.Add(bottom);
            main.Children.Add(txbLog);
            Content = main;

            btnSend.Click += (s, e) => SendTyped();
            txbText.KeyDown += (s, e) => { if (e.Key == Key.Enter) SendTyped(); };
            SetTexts();
        }

        public void SetTexts()
        {
            Title = Text("chatTitle", "Chat");
            lblTo.Content = Text("chatTo", "To:");
            btnSend.Content = Text("chatSend", "Send");
        }

        private static string Text(string key, string fallback)
        {
            return Application.Current?.TryFindResource(key) as string ?? fallback;
        }

        /// <summary>
        /// Items show "nick [login]"; a typed text that is no item is taken as the login.
        /// </summary>
        public void SetContacts(Dictionary<string, string> contacts)
        {
            string typed = cmbxTo.Text;
            cmbxTo.ItemsSource = contacts.Select(c => new KeyValuePair<string, string>(c.Key, c.Value + " [" + c.Key + "]")).ToList();
            cmbxTo.Text = typed;
        }

        public void AddLine(string line)
        {
            txbLog.AppendText(System.DateTime.Now.ToString("HH:mm:ss") + "  " + line + "\r\n");
            txbLog.ScrollToEnd();
        }

        private void SendTyped()
        {
            string to = cmbxTo.SelectedItem is KeyValuePair<string, string> item ? item.Key : cmbxTo.Text.Trim();
            if (string.IsNullOrEmpty(to) || string.IsNullOrEmpty(txbText.Text)) return;
            controller.SendMessage(to, txbText.Text);
            txbText.Clear();
        }

        /// <summary>
        /// The user's close only hides the window, so the conversation stays for the next opening.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!closing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnClosing(e);
        }

        public void CloseForGood()
        {
            closing = true;
            Close();
        }
    }
}
