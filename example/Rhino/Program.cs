// The host's part of Rhino, and no more: loads the plug-in named on the command line, raises Idle from
// the WinForms message loop and runs the command names typed on standard input on that same thread.
using System;
using System.Threading;
using System.Windows.Forms;
using Rhino;
using Rhino.Runtime;

static class Program
{
    static void Main(string[] args)
    {
        var ui = new WindowsFormsSynchronizationContext();
        SynchronizationContext.SetSynchronizationContext(ui);
        HostUtils.LoadPlugIn(args[0]);
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "Exit")
                ui.Send(_ => HostUtils.RunCommand(line), null);
            ui.Post(_ => RhinoApp.Exit(), null);
        }) { IsBackground = true };
        // Commands are read only after the first Idle, so the startup check runs before them.
        Application.Idle += (s, e) =>
        {
            HostUtils.RaiseIdle();
            if (reader.ThreadState.HasFlag(ThreadState.Unstarted))
                reader.Start();
        };
        Application.Run();
    }
}
