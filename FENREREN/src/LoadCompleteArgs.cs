using System;

namespace FENREREN
{
    /// <summary>
    /// Arguments of FENRERENMain.LoadInvoker.
    /// </summary>
    public class LoadCompleteArgs : EventArgs
    {
    }
}
