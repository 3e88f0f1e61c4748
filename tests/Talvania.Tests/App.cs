using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Talvania.Tests
{
    /// <summary>Drives the main window as a user does: menus, the toolbox tree, page tabs.</summary>
    static class App
    {
        public static TalvaniaMainForm Start()
        {
            TalvaniaMainForm form = new TalvaniaMainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static ToolStripMenuItem MenuItem(Form form, params string[] path)
        {
            ToolStripItemCollection items = form.MainMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
                items = item.DropDownItems;
            }
            return item;
        }

        public static T Private<T>(object target, string field)
        {
            for (System.Type type = target.GetType(); ; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (info != null) return (T)info.GetValue(target);
            }
        }

        /// <summary>Mono's file dialog is a form owned by the FileDialog: types the file name and presses Open or Save.</summary>
        public static void ChooseFile(Form form, string path)
        {
            object dialog = Private<object>(form, "owner");
            Private<ComboBox>(dialog, "fileNameComboBox").Text = path;
            Private<Button>(dialog, "openSaveButton").PerformClick();
        }

        /// <summary>Clicks a cell of the grid's row, as a user does to select it.</summary>
        public static void ClickRow(DataGridView grid, int row)
        {
            grid.ClearSelection();
            grid.Rows[row].Selected = true;
            typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(grid, new object[] { new DataGridViewCellEventArgs(1, row) });
        }

        /// <summary>Double-clicks a row of the page's grid, as a user does to edit it.</summary>
        public static void DoubleClickRow(DataPageView page, int row)
        {
            DataGridView grid = Grid(page);
            grid.ClearSelection();
            grid.Rows[row].Selected = true;
            typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(grid, new object[] { new DataGridViewCellEventArgs(1, row) });
        }

        /// <summary>All controls of a type inside the control, depth first.</summary>
        public static List<T> All<T>(Control parent) where T : Control
        {
            List<T> found = new List<T>();
            foreach (Control child in parent.Controls)
            {
                if (child is T) found.Add((T)child);
                found.AddRange(All<T>(child));
            }
            return found;
        }

        /// <summary>The grid's rows as their cells' texts joined with " | ".</summary>
        public static string[] Rows(DataGridView grid)
        {
            return grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join(" | ", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))).ToArray();
        }

        public static void Click(Control form, string button)
        {
            All<Button>(form).Single(b => b.Text == button).PerformClick();
        }

        /// <summary>
        /// Clicks the button with the mouse's messages, as a user does, so that what its handler
        /// throws goes where the message loop sends a window's errors.
        /// </summary>
        public static void MouseClick(Control form, string button)
        {
            Button target = All<Button>(form).Single(b => b.Text == button);
            System.Type msg = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
            MethodInfo send = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
                .Single(m => m.Name == "SendMessage" && m.GetParameters().Length == 4 && m.GetParameters()[1].ParameterType == msg);
            send.Invoke(null, new object[] { target.Handle, System.Enum.Parse(msg, "WM_LBUTTONDOWN"), (System.IntPtr)1, (System.IntPtr)0x50005 });
            send.Invoke(null, new object[] { target.Handle, System.Enum.Parse(msg, "WM_LBUTTONUP"), System.IntPtr.Zero, (System.IntPtr)0x50005 });
        }

        /// <summary>
        /// Инструменты → the tool: the work runs on the tool's window, which is closed after it.
        /// Message boxes are answered OK and returned, with the file dialogs' choices taken in turn
        /// from files.
        /// </summary>
        public static List<string> RunTool(TalvaniaMainForm form, string tool, System.Action<Form> work, params string[] files)
        {
            Queue<string> choices = new Queue<string>(files);
            List<string> messages = new List<string>();
            using (Dialogs dialogs = new Dialogs((f, text) =>
            {
                if (f.GetType().Name == "DialogForm") { ChooseFile(f, choices.Dequeue()); return DialogResult.None; }
                if (f.GetType().Namespace == "Talvania" || f.GetType().Namespace.StartsWith("System")) return DialogResult.OK;
                work(f);
                f.Close();
                return DialogResult.None;
            }))
            {
                MenuItem(form, "Инструменты", tool).PerformClick();
                messages.AddRange(dialogs.Seen.Where(s => s.StartsWith("ошибка") || s.StartsWith(": ")));
            }
            return messages;
        }

        /// <summary>Reads the "Конфигурация" page from the device, as the user does, and returns its shown values.</summary>
        public static string[] ReadConfigurationPage(TalvaniaMainForm form)
        {
            DoubleClickNode(form, "Конфигурация");
            using (new Dialogs((f, text) => DialogResult.OK))
                MenuItem(form, "Уставки устройства", "Скачать текущую вкладку").PerformClick();
            return Column(Tabs(form).CurrentDataPage, 2);
        }

        /// <summary>Pumps the window's messages until the condition holds or the time is up.</summary>
        public static bool WaitFor(System.Func<bool> condition, int milliseconds)
        {
            for (int waited = 0; !condition(); waited += 20)
            {
                if (waited > milliseconds) return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return true;
        }

        public static MainFrameClientArea ClientArea(Form form)
        {
            return form.Controls.OfType<MainFrameClientArea>().Single();
        }

        public static Document Document(TalvaniaMainForm form)
        {
            return Private<Document>(form, "m_Document");
        }

        public static TreeView Tree(TalvaniaMainForm form)
        {
            return Private<TreeView>(ClientArea(form).m_ToolBoxPanel, "m_ToolBoxTreeView");
        }

        /// <summary>The tree as "text[child, child]" lines, depth first.</summary>
        public static string TreeText(TreeNodeCollection nodes)
        {
            return string.Join(", ", nodes.Cast<TreeNode>().Select(n => n.Text + (n.Nodes.Count > 0 ? "[" + TreeText(n.Nodes) + "]" : "")));
        }

        /// <summary>Double-clicks the tree node found by its full name (nodeID), as a user does.</summary>
        public static void DoubleClickNode(TalvaniaMainForm form, string name)
        {
            ToolBoxPanel panel = ClientArea(form).m_ToolBoxPanel;
            TreeNode node = Tree(form).Nodes.Find(name, true).Single();
            panel.GetType().GetMethod("ToolBoxTreeView_NodeMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(panel, new object[] { Tree(form), new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 2, 0, 0) });
        }

        public static TabbedWorkArea Tabs(Form form)
        {
            return ClientArea(form).m_TabbedWorkArea;
        }

        public static DataGridView Grid(DataPageView page)
        {
            return page.DataPagePanel.Controls.OfType<DataView>().Single().m_DataGridView;
        }

        /// <summary>The page's shown cells of one column: 1 name, 2 value, 3 unit, 4 legend.</summary>
        public static string[] Column(DataPageView page, int column)
        {
            return Grid(page).Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[column].Value).ToArray();
        }

        public static string[] Values(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => (string)r["Value"]).ToArray();
        }

        /// <summary>"Новый", no auto-detection, and the model chosen by its line in the chooser; returns the chooser's lines.</summary>
        public static List<string> NewDocument(TalvaniaMainForm form, string model)
        {
            List<string> listed = new List<string>();
            using (new Dialogs((f, text) =>
            {
                if (text.Contains("автоматическое определение")) return DialogResult.No;
                if (text.Contains("закрыть текущий документ")) return DialogResult.OK;
                if (!(f is DataModelChooseDialog)) return DialogResult.Cancel;
                ListView list = f.Controls.OfType<ListView>().Single();
                listed.AddRange(list.Items.Cast<ListViewItem>().Select(i => i.Text));
                list.Items.Cast<ListViewItem>().Single(i => i.Text == model).Selected = true;
                f.Controls.OfType<Button>().Single(b => b.Text == "Выбрать").PerformClick();
                return DialogResult.None;
            }))
                MenuItem(form, "Файл уставок", "Новый").PerformClick();
            return listed;
        }
    }
}
