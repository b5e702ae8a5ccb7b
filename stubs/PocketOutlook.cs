// Stand-in for the phone's messaging screen (Microsoft.WindowsMobile.PocketOutlook): the compose
// form is one line on standard output.
using System;

namespace Microsoft.WindowsMobile.PocketOutlook
{
  public class Recipient
  {
    readonly string address;

    public Recipient(string address)
    {
      this.address = address;
    }

    public override string ToString()
    {
      return address;
    }
  }

  public static class MessagingApplication
  {
    public static void DisplayComposeForm(string accountName, string toAddresses)
    {
      Console.WriteLine("Compose " + accountName + " to " + toAddresses);
    }
  }
}
