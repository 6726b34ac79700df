using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Npgsql;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;

namespace Tests
{
    /// <summary>What the test classes share: the database as FormsHost's App.config names it, and the forms' dialogs.</summary>
    internal static class TestHelpers
    {
        /// <summary>Runs sql on the program's database, values as @p0, @p1 …; returns the first value.</summary>
        public static object Sql(string sql, params object[] args)
        {
            var cfg = ConfigurationManager.AppSettings;
            using (var conn = new NpgsqlConnection(string.Format(cfg["connstring"], cfg["DBIP"], 15)))
            using (var cmd = new NpgsqlCommand(sql, conn))
            {
                conn.Open();
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("p" + i, args[i]);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Runs act; a timer answers every message box it shows with Yes/OK (their texts are returned) and hands the
        /// first other modal dialog to onDialog. After 30 s every modal form is closed, so nothing blocks.
        /// </summary>
        public static List<string> Run(Action act, Action<Form> onDialog = null)
        {
            var texts = new List<string>();
            int ticks = 0;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                ticks++;
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.DialogResult == DialogResult.None).ToArray())
                {
                    var text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null || ticks > 300)
                    {
                        texts.Add(text != null ? (string)text.GetValue(f) : "timeout: " + f.Name);
                        f.DialogResult = DialogResult.Yes;
                    }
                    else if (onDialog != null)
                    {
                        var d = onDialog;
                        onDialog = null;
                        f.BeginInvoke(new Action(() => d(f)));
                    }
                }
            };
            timer.Start();
            try { act(); } finally { timer.Dispose(); }
            return texts;
        }

        public static T Find<T>(Form f, string name) where T : Control => (T)f.Controls.Find(name, true)[0];
    }

    /// <summary>
    /// A scale test plays the PLC of one scale: its server (own Num per test, since the stand-in's table and the
    /// scale's subscription live on) as ControllerHost's Servers.xml describes a scale, items "ns=2;s=Scale.…".
    /// </summary>
    public abstract class ScalePlcTests
    {
        protected readonly int num;
        protected static readonly string[] FormulaNames = { "Channel", "SetValue", "Speed", "Drop", "Stop", "OverproofDown", "OverproofUp", "Inch" };

        protected ScalePlcTests(int num) { this.num = num; }

        protected static Item It(int handle, string name, int seq = 0, int bytes = 0, int digits = 0, string type = "") =>
            new Item { ClientHandle = handle, ServerHandle = seq, NodeId = "ns=2;s=Scale." + name + (seq > 0 ? seq.ToString() : ""), Name = name, Type = type, Byte = bytes, DecimalDigit = digits };

        /// <summary>A handshake group: Start, Request, Receive, Complete from handle first on.</summary>
        protected static Group Hs(string name, int first) => new Group
        {
            Name = name, Num = 1,
            Items = new[] { "Start", "Request", "Receive", "Complete" }.Select((b, i) => It(first + i, name + "." + b)).ToList()
        };

        protected object Plc(string name) => PlcStandIn.GetValue(num, "ns=2;s=Scale." + name);
        protected void Plc(string name, object value) => PlcStandIn.SetValue(num, "ns=2;s=Scale." + name, value);
        protected void PlcBits(string group, bool value, params string[] bits) { foreach (string b in bits) Plc(group + "." + b, value); }
    }
}
