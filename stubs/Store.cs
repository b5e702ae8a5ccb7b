// Stand-in for the phone's message store: the folder named by MAPI_STORES holds one folder per
// store; a store's folder is its root folder, its subfolders are the folders, and each file in a
// folder is one message in text lines "From: ", "To: ", "Subject: " and "Date: ".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MAPIdotnet
{
  public class MAPI
  {
    public IMAPIMsgStore[] MessageStores
    {
      get
      {
        string[] paths = Directory.GetDirectories(Environment.GetEnvironmentVariable("MAPI_STORES"));
        Array.Sort(paths, StringComparer.Ordinal);
        return paths.Select(path => (IMAPIMsgStore)new Store(path)).ToArray();
      }
    }
  }

  class Store : IMAPIMsgStore
  {
    readonly string path;

    public Store(string path)
    {
      this.path = path;
    }

    public IMAPIFolderID RootFolder
    {
      get { return new Folder(path); }
    }

    public event MessageEventHandler MessageEvent;
    public event NewMessageEventHandler NewMessage;
    public event FolderEventHandler FolderEvent;

    public override string ToString()
    {
      return Path.GetFileName(path);
    }
  }

  /// <summary>
  /// A folder and its ID: the ID opens a new folder object with its own message table.
  /// </summary>
  class Folder : IMAPIFolderID, IMAPIFolder
  {
    readonly string path;
    List<Message> table;
    int next;

    public Folder(string path)
    {
      this.path = path;
      table = Sorted(Directory.GetFiles(path)).Select(file => new Message(file)).ToList();
    }

    static string[] Sorted(string[] paths)
    {
      Array.Sort(paths, StringComparer.Ordinal);
      return paths;
    }

    public IMAPIFolder OpenFolder()
    {
      return new Folder(path);
    }

    public string DisplayName
    {
      get { return Path.GetFileName(path); }
    }

    public override string ToString()
    {
      return DisplayName;
    }

    public int NumSubFolders
    {
      get { return Directory.GetDirectories(path).Length; }
    }

    public int NumSubItems
    {
      get { return table.Count; }
    }

    public IMAPIFolderID[] GetSubFolders(int count)
    {
      return Sorted(Directory.GetDirectories(path)).Take(count).Select(dir => (IMAPIFolderID)new Folder(dir)).ToArray();
    }

    public void SortMessagesByDeliveryTime(TableSortOrder order)
    {
      table = order == TableSortOrder.Desc ? table.OrderByDescending(m => m.LocalDeliveryTime).ToList()
        : table.OrderBy(m => m.LocalDeliveryTime).ToList();
      next = 0;
    }

    public IMAPIMessage[] GetNextMessages(int count)
    {
      IMAPIMessage[] messages = table.Skip(next).Take(count).ToArray();
      next += messages.Length;
      return messages;
    }
  }

  /// <summary>
  /// A message and its ID; the file is read once, at the first property or PopulateProperties.
  /// </summary>
  class Message : IMAPIMessageID, IMAPIMessage
  {
    readonly string path;
    Dictionary<string, string> headers;

    public Message(string path)
    {
      this.path = path;
    }

    public IMAPIMessage OpenMessage()
    {
      return new Message(path);
    }

    public IMAPIFolderID ParentFolder
    {
      get { return new Folder(Path.GetDirectoryName(path)); }
    }

    public void PopulateProperties(EMessageProperties properties)
    {
      headers = new Dictionary<string, string>();
      foreach (string line in File.ReadAllLines(path))
      {
        int colon = line.IndexOf(':');
        if (colon > 0 && !headers.ContainsKey(line.Substring(0, colon)))
          headers.Add(line.Substring(0, colon), line.Substring(colon + 1).Trim());
      }
    }

    string Header(string name)
    {
      if (headers == null)
        PopulateProperties(EMessageProperties.FullDisplayName | EMessageProperties.Subject | EMessageProperties.LocalDeliveryTime);
      string value;
      return headers.TryGetValue(name, out value) ? value : null;
    }

    public IMAPIContact Sender
    {
      get { return Header("From") == null ? null : new Contact(Header("From")); }
    }

    public string Subject
    {
      get { return Header("Subject"); }
    }

    public DateTime LocalDeliveryTime
    {
      get { return Header("Date") == null ? DateTime.MinValue : DateTime.Parse(Header("Date"), CultureInfo.InvariantCulture); }
    }

    public IMAPIContact[] Recipients
    {
      get
      {
        string to = Header("To") ?? "";
        return to.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(text => (IMAPIContact)new Contact(text)).ToArray();
      }
    }
  }

  /// <summary>
  /// A contact written "Name &lt;address&gt;", or the bare address that is also its name.
  /// </summary>
  class Contact : IMAPIContact
  {
    public Contact(string text)
    {
      int open = text.IndexOf('<');
      FullAddress = open < 0 ? text.Trim() : text.Substring(open + 1).TrimEnd().TrimEnd('>');
      Name = open > 0 ? text.Substring(0, open).Trim() : FullAddress;
    }

    public string Name { get; private set; }
    public string FullAddress { get; private set; }

    public Microsoft.WindowsMobile.PocketOutlook.Recipient AsPOOM()
    {
      return new Microsoft.WindowsMobile.PocketOutlook.Recipient(FullAddress);
    }

    public override string ToString()
    {
      return Name;
    }
  }
}
