using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WMAIOMAPIrawTest;
using Xunit;

namespace Tests
{
  /// <summary>
  /// Drives Form1 as Program starts it, over a store folder written for each test.
  /// </summary>
  public class Form1Tests : IDisposable
  {
    readonly string stores = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    readonly Form1 form;

    public Form1Tests()
    {
      Write("SMS/Inbox/a.txt", "From: Anna <+1555>", "To: Me <+1000>, +1666", "Subject: Old", "Date: 2026-11-01 08:00");
      Write("SMS/Inbox/b.txt", "From: +1777", "Subject: New", "Date: 2026-11-03 09:30");
      Write("SMS/Inbox/c.txt", "From: Ben <ben@example.org>", "To: Me <+1000>", "Subject: Middle", "Date: 2026-11-02 10:00");
      Directory.CreateDirectory(Path.Combine(stores, "SMS/Inbox/Nested"));
      Write("Mail/Sent Items/a.txt", "From: Me <me@example.org>", "To: Carol <carol@example.org>", "Subject: Hi", "Date: 2026-11-01 08:00");
      Environment.SetEnvironmentVariable("MAPI_STORES", stores);
      form = new Form1();
      form.Show();
    }

    public void Dispose()
    {
      form.Dispose();
      Directory.Delete(stores, true);
    }

    void Write(string name, params string[] lines)
    {
      Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(stores, name)));
      File.WriteAllLines(Path.Combine(stores, name), lines);
    }

    T Field<T>(string name)
    {
      return (T)typeof(Form1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
    }

    TreeView Folders { get { return Field<TreeView>("treeViewMain"); } }
    TreeView Messages { get { return Field<TreeView>("treeViewMessages"); } }
    MenuItem Menu { get { return Field<MenuItem>("menuItemSelect"); } }

    static string[] Texts(TreeNodeCollection nodes)
    {
      return nodes.Cast<TreeNode>().Select(node => node.Text).ToArray();
    }

    [Fact]
    public void ListsEachStoreWithItsFolderTree()
    {
      Assert.Equal(new[] { "Mail", "SMS" }, Texts(Folders.Nodes));
      Assert.Equal(new[] { "Sent Items (1 sub items)" }, Texts(Folders.Nodes[0].Nodes));
      Assert.Equal(new[] { "Inbox (3 sub items)" }, Texts(Folders.Nodes[1].Nodes));
      Assert.Equal(new[] { "Nested (0 sub items)" }, Texts(Folders.Nodes[1].Nodes[0].Nodes));
    }

    [Fact]
    public void SelectOnAFolderShowsItsMessagesNewestFirst()
    {
      Folders.SelectedNode = Folders.Nodes[1].Nodes[0];
      Menu.PerformClick();

      Assert.True(Messages.Visible);
      Assert.False(Folders.Visible);
      Assert.Equal("Folders", Menu.Text);
      Assert.Equal(new[] { "Sender: +1777", "Subject: New", "Delivery date: 9:30 3/11/26" }, Texts(Messages.Nodes[0].Nodes));
      Assert.Equal(new[] { "Sender: ben@example.org", "Subject: Middle", "Delivery date: 10:00 2/11/26", "Recipients" }, Texts(Messages.Nodes[1].Nodes));
      Assert.Equal(new[] { "Sender: +1555", "Subject: Old", "Delivery date: 8:00 1/11/26", "Recipients" }, Texts(Messages.Nodes[2].Nodes));
      Assert.Equal(new[] { "Me (+1000)", "+1666 (+1666)" }, Texts(Messages.Nodes[2].Nodes[3].Nodes));
    }

    [Fact]
    public void SelectOnAStoreNodeDoesNothing()
    {
      Folders.SelectedNode = Folders.Nodes[1];
      Menu.PerformClick();

      Assert.True(Folders.Visible);
      Assert.Equal("Select", Menu.Text);
    }

    [Fact]
    public void FoldersComposesToASelectedContactAndShowsTheTreeRefreshed()
    {
      TextWriter console = Console.Out;
      StringWriter output = new StringWriter();
      Console.SetOut(output);
      try
      {
        Folders.SelectedNode = Folders.Nodes[1].Nodes[0];
        Menu.PerformClick();
        Messages.SelectedNode = Messages.Nodes[2].Nodes[3].Nodes[1];
        Write("SMS/Inbox/d.txt", "From: +1888", "Subject: Later", "Date: 2026-11-04 08:00");
        Menu.PerformClick();
        Assert.Equal("Compose SMS to +1666" + Environment.NewLine, output.ToString());
        Assert.True(Folders.Visible);
        Assert.Equal("Select", Menu.Text);
        Assert.Equal(new[] { "Inbox (4 sub items)" }, Texts(Folders.Nodes[1].Nodes));

        Folders.SelectedNode = Folders.Nodes[1].Nodes[0];
        Menu.PerformClick();
        Messages.SelectedNode = Messages.Nodes[0].Nodes[1];
        Menu.PerformClick();
        Assert.Equal("Compose SMS to +1666" + Environment.NewLine, output.ToString());
        Assert.True(Folders.Visible);
      }
      finally
      {
        Console.SetOut(console);
      }
    }
  }
}
