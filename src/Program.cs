using System;
using System.Windows.Forms;

namespace WMAIOMAPIrawTest
{
  static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [MTAThread]
    static void Main()
    {
      // Runs the message loop on the main form; the app ends when Form1 closes.
      Application.Run(new Form1());
    }
  }
}
