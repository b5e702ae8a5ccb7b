/*
 * Lists every MAPI message store with its folder hierarchy in one tree. When a folder is chosen
 * through the menu item, a second tree replaces it and lists that folder's messages with sender,
 * subject, delivery time and recipients. The constructor opens MAPI and caches the store array
 * once, and PopulateFolderTree rebuilds the folder tree from that cache and hooks each store's
 * notification events to message-box handlers. Folder nodes carry their folder ID in Tag, which
 * menuItemSelect_Click reads to open the folder. The same menu item flips both trees' visibility,
 * so only one of the two docked trees shows at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MAPIdotnet;

namespace WMAIOMAPIrawTest
{
  public class Form1 : System.Windows.Forms.Form
  {
    #region Windows Form Designer generated code

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose (bool disposing)
    {
      if( disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose (disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.mainMenu1 = new System.Windows.Forms.MainMenu();
      this.treeViewMain = new System.Windows.Forms.TreeView();
      this.treeViewMessages = new System.Windows.Forms.TreeView();
      this.menuItemSelect = new System.Windows.Forms.MenuItem();
      this.SuspendLayout();
      // 
      // mainMenu1
      // 
      this.mainMenu1.MenuItems.Add(this.menuItemSelect);
      // 
      // treeViewMain
      // 
      this.treeViewMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.treeViewMain.Location = new System.Drawing.Point(0, 0);
      this.treeViewMain.Name = "treeViewMain";
      this.treeViewMain.Size = new System.Drawing.Size(240, 268);
      this.treeViewMain.TabIndex = 0;
      this.treeViewMain.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewMain_AfterSelect);
      // 
      // treeViewMessages
      // 
      this.treeViewMessages.Dock = System.Windows.Forms.DockStyle.Fill;
      this.treeViewMessages.Location = new System.Drawing.Point(0, 0);
      this.treeViewMessages.Name = "treeViewMessages";
      this.treeViewMessages.Size = new System.Drawing.Size(240, 268);
      this.treeViewMessages.TabIndex = 1;
      this.treeViewMessages.Visible = false;
      // 
      // menuItemSelect
      // 
      this.menuItemSelect.Text = "Select";
      this.menuItemSelect.Click += new System.EventHandler(this.menuItemSelect_Click);
      // 
      // Form1
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.AutoScroll = true;
      this.ClientSize = new System.Drawing.Size(240, 268);
      this.Controls.Add(this.treeViewMessages);
      this.Controls.Add(this.treeViewMain);
      this.Menu = this.mainMenu1;
      this.Name = "Form1";
      this.Text = "Form1";
      this.ResumeLayout(false);

    }
    #endregion
    private System.Windows.Forms.MainMenu mainMenu1;
    private TreeView treeViewMain;
    private TreeView treeViewMessages;
    private MenuItem menuItemSelect;
    private System.ComponentModel.IContainer components = null;

    public Form1()
    {
      InitializeComponent();

      mapi = new MAPI();
      // The store array is fetched only here; every later rebuild of the folder tree reuses it.
      stores = mapi.MessageStores;

      treeViewMessages.Visible = false;

      PopulateFolderTree();
    }

    void PopulateFolderTree()
    {
      // Clearing first lets this run again when returning from the message view without
      // duplicating nodes.
      treeViewMain.Nodes.Clear();
      
      foreach (IMAPIMsgStore store in stores)
      {
        // Store nodes get no Tag, so the Select command ignores them.
        TreeNode storeNode = new TreeNode(store.ToString());
        treeViewMain.Nodes.Add(storeNode);
        PopulateFolders(store.RootFolder.OpenFolder(), storeNode);

        // Removing each handler before adding it keeps a single subscription per store across
        // rebuilds; removing a handler that is not attached has no effect.
        store.MessageEvent -= store_MessageEvent;
        store.NewMessage -= store_NewMessage;
        store.FolderEvent -= store_FolderEvent;
        store.MessageEvent += new MessageEventHandler(store_MessageEvent);
        store.NewMessage += new NewMessageEventHandler(store_NewMessage);
        store.FolderEvent += new FolderEventHandler(store_FolderEvent);

        treeViewMain.Focus();
      }
    }

    /// <summary>
    /// Adds one node per subfolder depth first, labelled with its name and item count, such as
    /// "Inbox (3 sub items)", then recurses into it.
    /// </summary>
    void PopulateFolders(IMAPIFolder folder, TreeNode node)
    {
      IMAPIFolderID[] subfolderIDs = folder.GetSubFolders(folder.NumSubFolders);
      foreach(IMAPIFolderID subfolderID in subfolderIDs)
      {
        IMAPIFolder subfolder = subfolderID.OpenFolder();
        TreeNode subfolderNode = new TreeNode(subfolder.ToString()+
          " ("+subfolder.NumSubItems+" sub items)");
        // The ID, not the opened folder, is kept so menuItemSelect_Click can reopen the folder on
        // demand.
        subfolderNode.Tag = subfolderID;
        node.Nodes.Add(subfolderNode);
        PopulateFolders(subfolder, subfolderNode);
      }
    }

    void store_FolderEvent(IMAPIFolderID newFolderID, IMAPIFolderID oldFolderID, EEventMask flags)
    {
      // The handlers open the new ID each event passes in and show its details along with the
      // event flags.
      IMAPIFolder folder = newFolderID.OpenFolder();
      MessageBox.Show(folder.DisplayName, "Folder event: "+flags.ToString());
    }

    void store_MessageEvent(IMAPIMessageID newMessageID, IMAPIMessageID oldMessageID, EEventMask messageFlags)
    {
      IMAPIMessage message = newMessageID.OpenMessage();
      string text = message.Subject + " at " + message.LocalDeliveryTime.ToString();
      MessageBox.Show(text + ", in " + newMessageID.ParentFolder.OpenFolder().DisplayName, 
        "Message event: "+messageFlags.ToString());
    }

    void store_NewMessage(IMAPIMessageID newMessageID, EMessageFlags flags)
    {
      IMAPIMessage message = newMessageID.OpenMessage();
      string text = message.Subject+", from "+message.Sender;
      MessageBox.Show(text, "New message: "+flags.ToString());
    }

    private void treeViewMain_AfterSelect(object sender, TreeViewEventArgs e)
    {
    }
    MAPI mapi;
    IMAPIMsgStore[] stores;

    private void menuItemSelect_Click(object source, EventArgs e)
    {
      // Whether the folder tree is visible tells which view is showing and so what this command
      // does.
      if (treeViewMain.Visible)
      {
        TreeNode node = treeViewMain.SelectedNode;
        // Nothing happens for an empty selection or for a store node, which has no Tag.
        if (node == null || node.Tag == null) return;
        treeViewMessages.Nodes.Clear();

        treeViewMain.Visible = !treeViewMain.Visible;
        treeViewMessages.Visible = !treeViewMessages.Visible;

        // A placeholder node plus Refresh repaints the view before the slow message load starts.
        treeViewMessages.Nodes.Add("Populating nodes now...");
        this.Refresh();

        IMAPIFolderID folderID = node.Tag as IMAPIFolderID;
        IMAPIFolder folder = folderID.OpenFolder();
        treeViewMessages.Tag = folder;
        // sort messages in folder by date
        folder.SortMessagesByDeliveryTime(TableSortOrder.Desc);

        // Asks for as many messages as the folder reports holding.
        IMAPIMessage[] messages = folder.GetNextMessages(folder.NumSubItems);
        // Message nodes are collected here and added with a single AddRange once all are built.
        TreeNode[] nodes = new TreeNode[messages.Length];
        for (int i=0; i<messages.Length; i++)
        {
          IMAPIMessage message = messages[i];

          // make a node for the message
          TreeNode messageNode = new TreeNode(i.ToString());
          messageNode.Tag = message;
          // Requests the properties that the child nodes below read.
          message.PopulateProperties(EMessageProperties.FullDisplayName |
            EMessageProperties.Subject | EMessageProperties.LocalDeliveryTime);
          // list the sender
          IMAPIContact sender = message.Sender;
          if (sender!=null)
          {
            TreeNode senderNode = new TreeNode("Sender: "+sender.FullAddress);
            senderNode.Tag = sender;
            messageNode.Nodes.Add(senderNode);
          }
          // list the subject
          messageNode.Nodes.Add("Subject: "+message.Subject);
          // list the delivery date
          DateTime dt = message.LocalDeliveryTime;
          // The node variable is reused for the date and recipient children; each child's Tag
          // holds the object it shows.
          node = new TreeNode("Delivery date: "+dt.ToString("H:mm d/MM/yy"));
          node.Tag = dt;
          messageNode.Nodes.Add(node);
          // list the recipients
          IMAPIContact[] recipients = message.Recipients;
          // The Recipients group is added only when the message has at least one recipient.
          if (recipients.Length > 0)
          {
            TreeNode recipientNode = new TreeNode("Recipients");
            foreach (IMAPIContact recipient in recipients)
            {
              node = new TreeNode(recipient.Name+" ("+recipient.FullAddress+')');
              node.Tag = recipient;
              recipientNode.Nodes.Add(node);
            }
            messageNode.Nodes.Add(recipientNode);
          }
          nodes[i] = messageNode;
        }

        treeViewMessages.Nodes.Add("Done populating, adding now...");
        this.Refresh();
        this.SuspendLayout();
        // Clearing removes both status lines so that only message nodes remain.
        treeViewMessages.Nodes.Clear();
        treeViewMessages.Nodes.AddRange(nodes);
        this.ResumeLayout();

        // An empty folder leaves nothing selected.
        if (treeViewMessages.Nodes.Count > 0)
          treeViewMessages.SelectedNode = treeViewMessages.Nodes[0];

        menuItemSelect.Text = "Folders";
        treeViewMessages.Focus();
      }
      else // go back up to the folder tree
      {
        Object selectableTag = treeViewMessages.SelectedNode != null ? treeViewMessages.SelectedNode.Tag : null;
        // Only sender and recipient nodes carry a contact in Tag; when one is selected on leaving,
        // an SMS compose form opens, addressed with the text of that contact's AsPOOM() result.
        if(selectableTag != null && typeof(IMAPIContact).IsAssignableFrom(selectableTag.GetType()))
        {
          IMAPIContact contact = selectableTag as IMAPIContact;
          Microsoft.WindowsMobile.PocketOutlook.MessagingApplication.DisplayComposeForm("SMS", contact.AsPOOM().ToString());
        }
        menuItemSelect.Text = "Select";
        // Flipping both flags restores the folder view, matching the toggle used when entering the
        // message view.
        treeViewMain.Visible = !treeViewMain.Visible;
        treeViewMessages.Visible = !treeViewMessages.Visible;
        // this is just lazy, but it means that any new messages will be displayed
        // it should really show all - and save some time - by only updating the top folder.
        PopulateFolderTree();
      }
    }
  }
}
