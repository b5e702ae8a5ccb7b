// Stand-in for the phone's message store: the folder named by MAPI_STORES holds one folder per
// store; a store's folder is its root folder, its subfolders are the folders, and each file in a
// folder is one message in text lines "From: ", "To: ", "Subject: " and "Date: ". Each store polls
// its tree and raises its events on the thread that created MAPI, as the phone's store notifies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace MAPIdotnet
{
  public class MAPI
  {
    readonly SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();

    public IMAPIMsgStore[] MessageStores
    {
      get
      {
        string[] paths = Directory.GetDirectories(Environment.GetEnvironmentVariable("MAPI_STORES"));
        Array.Sort(paths, StringComparer.Ordinal);
        return paths.Select(path => (IMAPIMsgStore)new Store(path, context)).ToArray();
      }
    }
  }

  class Store : IMAPIMsgStore
  {
    readonly string path;
    readonly SynchronizationContext context;
    readonly Timer timer;
    Dictionary<string, DateTime> entries;

    public Store(string path, SynchronizationContext context)
    {
      this.path = path;
      this.context = context;
      entries = Entries();
      timer = new Timer(Poll, null, 500, 500);
    }

    /// <summary>
    /// The store's folders, with DateTime.MinValue, and its messages, with their write times.
    /// </summary>
    Dictionary<string, DateTime> Entries()
    {
      Dictionary<string, DateTime> now = new Dictionary<string, DateTime>();
      now[path] = DateTime.MinValue;
      foreach (string dir in Directory.GetDirectories(path, "*", SearchOption.AllDirectories))
        now[dir] = DateTime.MinValue;
      foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
        if (!Path.GetFileName(file).StartsWith("."))
          now[file] = File.GetLastWriteTimeUtc(file);
      return now;
    }

    /// <summary>
    /// Raises one event for each message or folder that changed since the last poll; what came
    /// with a new or renamed folder is part of that folder's event.
    /// </summary>
    void Poll(object state)
    {
      lock (timer)
      {
        Dictionary<string, DateTime> old = entries;
        try
        {
          entries = Entries();
        }
        catch (IOException)
        {
          return;
        }
        foreach (KeyValuePair<string, DateTime> entry in entries)
        {
          DateTime before;
          string parent = Path.GetDirectoryName(entry.Key);
          if (old.TryGetValue(entry.Key, out before))
          {
            if (before != entry.Value)
              Raise(() => MessageEvent?.Invoke(new Message(entry.Key), null, EEventMask.ObjectModified));
          }
          else if (!old.ContainsKey(parent))
            continue;
          else if (entry.Value != DateTime.MinValue)
            Raise(() => NewMessage?.Invoke(new Message(entry.Key), EMessageFlags.Unread));
          else
          {
            string renamed = old.Keys.FirstOrDefault(dir => old[dir] == DateTime.MinValue && !entries.ContainsKey(dir)
              && Path.GetDirectoryName(dir) == parent);
            Raise(() => FolderEvent?.Invoke(new Folder(entry.Key), renamed == null ? null : new Folder(renamed),
              renamed == null ? EEventMask.ObjectCreated : EEventMask.ObjectMoved));
          }
        }
      }
    }

    void Raise(Action handlers)
    {
      context.Post(state => handlers(), null);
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
    }

    static string[] Sorted(string[] paths)
    {
      Array.Sort(paths, StringComparer.Ordinal);
      return paths;
    }

    public IMAPIFolder OpenFolder()
    {
      Folder folder = new Folder(path);
      folder.table = Sorted(Directory.GetFiles(path)).Select(file => new Message(file)).ToList();
      return folder;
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
      if (headers != null)
        return;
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
