// Stand-in for the MAPIdotnet library over a phone's message store: the types and members that
// Form1 uses, over a folder tree on disk (see Store.cs).
using System;

namespace MAPIdotnet
{
  [Flags]
  public enum EMessageProperties
  {
    FullDisplayName = 1,
    Subject = 2,
    LocalDeliveryTime = 4
  }

  public enum TableSortOrder
  {
    Asc,
    Desc
  }

  [Flags]
  public enum EEventMask
  {
    ObjectCreated = 1,
    ObjectModified = 2,
    ObjectMoved = 4
  }

  public enum EMessageFlags
  {
    Unread
  }

  public delegate void MessageEventHandler(IMAPIMessageID newMessageID, IMAPIMessageID oldMessageID, EEventMask messageFlags);
  public delegate void NewMessageEventHandler(IMAPIMessageID newMessageID, EMessageFlags flags);
  public delegate void FolderEventHandler(IMAPIFolderID newFolderID, IMAPIFolderID oldFolderID, EEventMask flags);

  public interface IMAPIMsgStore
  {
    IMAPIFolderID RootFolder { get; }
    event MessageEventHandler MessageEvent;
    event NewMessageEventHandler NewMessage;
    event FolderEventHandler FolderEvent;
  }

  public interface IMAPIFolderID
  {
    IMAPIFolder OpenFolder();
  }

  public interface IMAPIFolder
  {
    string DisplayName { get; }
    int NumSubFolders { get; }
    int NumSubItems { get; }
    IMAPIFolderID[] GetSubFolders(int count);
    void SortMessagesByDeliveryTime(TableSortOrder order);
    IMAPIMessage[] GetNextMessages(int count);
  }

  public interface IMAPIMessageID
  {
    IMAPIMessage OpenMessage();
    IMAPIFolderID ParentFolder { get; }
  }

  public interface IMAPIMessage
  {
    void PopulateProperties(EMessageProperties properties);
    IMAPIContact Sender { get; }
    string Subject { get; }
    DateTime LocalDeliveryTime { get; }
    IMAPIContact[] Recipients { get; }
  }

  public interface IMAPIContact
  {
    string Name { get; }
    string FullAddress { get; }
    Microsoft.WindowsMobile.PocketOutlook.Recipient AsPOOM();
  }
}
