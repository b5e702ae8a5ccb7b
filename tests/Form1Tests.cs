/*
 * Runs Form1 against the stub store. Each test instance writes a fresh folder tree under its own
 * temp path, points MAPI_STORES at it, then builds and shows a new form. The tests reach the
 * form's private tree views and menu item by reflection and act through node selection and menu
 * clicks. They check node texts, visibility, console output and message boxes. One click on a
 * folder shows its messages; the next click goes back to the folder tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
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
    /// <summary>
    /// A new GUID per instance keeps each test's tree apart from any other run.
    /// </summary>
    readonly string stores = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    readonly Form1 form;

    public Form1Tests()
    {
      // The To line splits on commas into two recipients, one written with a name and one as a
      // bare address.
      Write("SMS/Inbox/a.txt", "From: Anna <+1555>", "To: Me <+1000>, +1666", "Subject: Old", "Date: 2026-11-01 08:00");
      Write("SMS/Inbox/b.txt", "From: +1777", "Subject: New", "Date: 2026-11-03 09:30");
      Write("SMS/Inbox/c.txt", "From: Ben <ben@example.org>", "To: Me <+1000>", "Subject: Middle", "Date: 2026-11-02 10:00");
      // Empty folder: it gives a subfolder node whose count is zero.
      Directory.CreateDirectory(Path.Combine(stores, "SMS/Inbox/Nested"));
      Write("Mail/Sent Items/a.txt", "From: Me <me@example.org>", "To: Carol <carol@example.org>", "Subject: Hi", "Date: 2026-11-01 08:00");
      // Set before Form1 is built, since the stub store reads this variable when it lists the
      // stores.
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
      // Creates missing parent folders first, for example SMS/Inbox for SMS/Inbox/a.txt.
      Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(stores, name)));
      File.WriteAllLines(Path.Combine(stores, name), lines);
    }

    T Field<T>(string name)
    {
      // GetField gives null for a name Form1 lacks, so a renamed field fails here with
      // NullReferenceException.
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
      // Stores come in ordinal order, so Mail comes before SMS.
      Assert.Equal(new[] { "Mail", "SMS" }, Texts(Folders.Nodes));
      Assert.Equal(new[] { "Sent Items (1 sub items)" }, Texts(Folders.Nodes[0].Nodes));
      // Only files count as sub items, so Inbox shows 3 even though it also holds the Nested
      // folder.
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
      // Newest first: b (Nov 3), then c (Nov 2), then a (Nov 1). b has no To line, so it has no
      // Recipients node. The sender shows only the address parsed from the From line.
      Assert.Equal(new[] { "Sender: +1777", "Subject: New", "Delivery date: 9:30 3/11/26" }, Texts(Messages.Nodes[0].Nodes));
      Assert.Equal(new[] { "Sender: ben@example.org", "Subject: Middle", "Delivery date: 10:00 2/11/26", "Recipients" }, Texts(Messages.Nodes[1].Nodes));
      Assert.Equal(new[] { "Sender: +1555", "Subject: Old", "Delivery date: 8:00 1/11/26", "Recipients" }, Texts(Messages.Nodes[2].Nodes));
      // A bare address serves as its own name, so +1666 shows as "+1666 (+1666)".
      Assert.Equal(new[] { "Me (+1000)", "+1666 (+1666)" }, Texts(Messages.Nodes[2].Nodes[3].Nodes));
    }

    [Fact]
    public void SelectOnAStoreNodeDoesNothing()
    {
      // Nodes[1] is the SMS store node itself, not a folder.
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
        // Selects a's second recipient, +1666. The new file is written before the click, so the
        // tree shown afterwards must have been rebuilt.
        Messages.SelectedNode = Messages.Nodes[2].Nodes[3].Nodes[1];
        Write("SMS/Inbox/d.txt", "From: +1888", "Subject: Later", "Date: 2026-11-04 08:00");
        Menu.PerformClick();
        // The account name is the store's folder name, SMS.
        Assert.Equal("Compose SMS to +1666" + Environment.NewLine, output.ToString());
        Assert.True(Folders.Visible);
        Assert.Equal("Select", Menu.Text);
        Assert.Equal(new[] { "Inbox (4 sub items)" }, Texts(Folders.Nodes[1].Nodes));

        Folders.SelectedNode = Folders.Nodes[1].Nodes[0];
        Menu.PerformClick();
        // d is now the newest message, and its child at index 1 is the subject node. The unchanged
        // output below shows that a non-contact node composes nothing but still goes back to the
        // folders.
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

    [Fact]
    public void EachStoreChangeShowsOneBoxAfterATripToAFolder()
    {
      // Go to a folder and back once before changing the store.
      Folders.SelectedNode = Folders.Nodes[1].Nodes[0];
      Menu.PerformClick();
      Menu.PerformClick();
      List<string> boxes = new List<string>();
      List<Form> seen = new List<Form> { form };
      // A Forms timer ticks on the UI thread, so it only runs while the loop below pumps messages.
      System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 };
      closer.Tick += delegate
      {
        // Only the box shown last can close; a box shown over another keeps that one open.
        Form box = Application.OpenForms[Application.OpenForms.Count - 1];
        if (box == form)
          return;
        if (!seen.Contains(box))
        {
          seen.Add(box);
          // Mono's message box keeps its text in this field.
          boxes.Add(box.Text + " | " + box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
        }
        box.Close();
      };
      closer.Start();
      // Three changes: a new file gives NewMessage, the rewritten a.txt gives a modified event,
      // and the new Mail/Archive folder gives ObjectCreated because no sibling folder vanished.
      Write("SMS/Inbox/d.txt", "From: Dan <+1888>", "Subject: Later", "Date: 2026-11-04 08:00");
      Write("SMS/Inbox/a.txt", "From: Anna <+1555>", "Subject: Edited", "Date: 2026-11-01 08:00");
      Directory.CreateDirectory(Path.Combine(stores, "Mail/Archive"));
      // About 2 s of pumping covers several 500 ms polls and runs the events the store posts.
      for (int i = 0; i < 100; i++)
      {
        Application.DoEvents();
        Thread.Sleep(20);
      }
      closer.Dispose();
      // Sorting removes any dependence on the order in which the events arrive.
      boxes.Sort(StringComparer.Ordinal);
      Assert.Equal(new[] { "Folder event: ObjectCreated | Archive", "Message event: ObjectModified | Edited at "
        + new DateTime(2026, 11, 1, 8, 0, 0) + ", in Inbox", "New message: Unread | Later, from Dan" }, boxes);
    }
  }
}
