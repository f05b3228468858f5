/*
 * Drives frmMain through its buttons with PerformClick and checks lblMessage, with each key
 * represented by an empty .key file in a temporary folder named by USBKEY2000_DIR. Each test gets
 * its own folder from the constructor, and Dispose closes every shown form before deleting that
 * folder. The helpers look controls up by their designer names, so renaming a field in
 * frmMain.Designer.cs breaks them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

// USBKEY2000_DIR, the stand-in key's folder, is one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SuperMap.RealEstate.SecurityDevice.Manager.Tests
{
    public class frmMainTests : IDisposable
    {
        private const string ExportId = "459a1f17-c446-41c7-a52b-5cb63c6ca39f";
        private const string Password = "SuperMap.RealEstate.SecurityDevices";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with its own empty key
        /// folder.
        /// </summary>
        private readonly string _KeyFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly List<Form> _Forms = new List<Form>();

        public frmMainTests()
        {
            Directory.CreateDirectory(_KeyFolder);
            // An environment variable is process-wide, which is why test parallelization is
            // disabled above.
            Environment.SetEnvironmentVariable("USBKEY2000_DIR", _KeyFolder);
        }

        public void Dispose()
        {
            // Closing first runs each window's FormClosed handler, which closes its device, before
            // the key files are removed.
            _Forms.ForEach(form => form.Close());
            Directory.Delete(_KeyFolder, true);
        }

        private string PlugIn(string name)
        {
            string path = Path.Combine(_KeyFolder, name + ".key");
            // A zero-length file is a key that was never initialized; tests check the length stays
            // 0 to prove nothing was written.
            File.WriteAllBytes(path, new byte[0]);
            return path;
        }

        private frmMain Show(frmMain form)
        {
            _Forms.Add(form);
            form.Show();
            return form;
        }

        private frmMain Start()
        {
            return Show(new frmMain(ExportId, string.Empty, string.Empty));
        }

        private static T Get<T>(Form form, string name) where T : Control
        {
            // Searches child controls too; indexing [0] throws if no control has that name.
            return (T)form.Controls.Find(name, true)[0];
        }

        private static string Click(Form form, string button)
        {
            Get<Button>(form, button).PerformClick();
            return Get<Label>(form, "lblMessage").Text;
        }

        private static readonly string[] Boxes = { "txtName", "txtUser", "txtKey", "txtDate", "txtUrl" };

        /// <summary>
        /// values needs at least five entries, in Boxes order: name, user, key, date, url.
        /// </summary>
        private static string Write(Form form, string password, params string[] values)
        {
            for (int i = 0; i < Boxes.Length; i++)
            {
                Get<TextBox>(form, Boxes[i]).Text = values[i];
            }
            Get<TextBox>(form, "txtPassword").Text = password;
            return Click(form, "btnWrite");
        }

        private static string[] Read(Form form)
        {
            // Filling the boxes with "?" first proves the values came from the read, since a
            // failed Read leaves the boxes untouched.
            Array.ForEach(Boxes, box => Get<TextBox>(form, box).Text = "?");
            Assert.Equal("成功读取数字证书。", Click(form, "btnRead"));
            return Array.ConvertAll(Boxes, box => Get<TextBox>(form, box).Text);
        }

        [Fact]
        public void BothConstructorsOpenTheWindow()
        {
            frmMain form = Show(new frmMain(ExportId, "import", "relation"));
            Assert.True(form.Visible);
            Assert.Equal("数字证书管理", form.Text);
            form.Close();

            // A one-element array covers the branch where relationId becomes empty.
            Assert.True(Show(new frmMain(ExportId, new[] { "import" })).Visible);
            Assert.True(Show(new frmMain(ExportId, new[] { "import", "relation" })).Visible);
        }

        [Fact]
        public void WriteWithAWrongPasswordChangesNothing()
        {
            string key = PlugIn("1");
            Assert.Equal("写入数字证书失败「密钥错误」", Write(Start(), "password", "名称", "user", "key", "date", "url"));
            Assert.Equal(0, new FileInfo(key).Length);
        }

        [Fact]
        public void FindShowsTheKeyChosenByIndex()
        {
            frmMain form = Start();
            // With no key file, Find fails and leaves lblVersion empty, and Reset fails too.
            Assert.Equal("请插入数字证书。", Click(form, "btnFind"));
            Assert.Equal(string.Empty, Get<Label>(form, "lblVersion").Text);
            Assert.Equal("重置写入密码失败。", Click(form, "btnReset"));

            string first = PlugIn("a"), second = PlugIn("b");
            Assert.Equal("成功找到数字证书。", Click(form, "btnFind"));
            Assert.Equal("版本：1", Get<Label>(form, "lblVersion").Text);

            // With files a and b present, index 1 opens b here: only b receives the written name
            // while a stays 0 bytes.
            Get<NumericUpDown>(form, "numIndex").Value = 1;
            Assert.Equal("成功找到数字证书。", Click(form, "btnFind"));
            Assert.Equal("成功初始化数字证书。", Click(form, "btnReset"));
            Assert.Equal("成功写入数字证书。", Write(form, Password, "第二把", "u", "k", "d", "url"));
            Assert.Equal(0, new FileInfo(first).Length);
            Assert.Contains("第二把", Encoding.UTF8.GetString(File.ReadAllBytes(second)));
        }

        [Fact]
        public void ANewKeyIsReadOnlyAfterReset()
        {
            PlugIn("1");
            frmMain form = Start();
            // A new key fails both Read and Write until Reset; after Reset all five values read
            // back empty.
            Assert.StartsWith("读取数字证书失败，", Click(form, "btnRead"));
            Assert.Equal("写入数字证书失败。", Write(form, Password, "名称", "user", "key", "date", "url"));

            Assert.Equal("成功初始化数字证书。", Click(form, "btnReset"));
            Assert.Equal(new[] { "", "", "", "", "" }, Read(form));
        }

        [Fact]
        public void WrittenValuesAreReadBackInANewWindow()
        {
            PlugIn("1");
            string[] values = { "不动产登记中心", "admin", "8F3A-21C7", "2026-12-11", "http://localhost/realestate" };
            frmMain form = Start();
            Click(form, "btnReset");
            Assert.Equal("成功写入数字证书。", Write(form, Password, values));
            form.Close();

            // The new window reads without clicking Find first and still gets every value written
            // by the closed one.
            Assert.Equal(values, Read(Start()));
        }

        [Fact]
        public void ASecondShorterWriteReadsBackExactly()
        {
            PlugIn("1");
            frmMain form = Start();
            Click(form, "btnReset");
            // Writing longer values first shows that a shorter second write reads back exactly,
            // with nothing left over from the longer one.
            Write(form, Password, "不动产登记中心", "administrator", "8F3A-21C7-55D0", "2026-12-11 08:00", "http://localhost/realestate");
            string[] shorter = { "登记", "ab", "8F", "26", "u" };
            Assert.Equal("成功写入数字证书。", Write(form, Password, shorter));
            Assert.Equal(shorter, Read(form));
        }
    }
}
