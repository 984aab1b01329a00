/*
 * Runs the enter action when constructed and the exit action on Dispose, so a using block brackets
 * its body.
 */
using System;

namespace SolroZo.Outlook.Service.ServiceUtils
{
    public sealed class Guard : IDisposable
    {
        Action _exit;
        public Guard(Action enter, Action exit)
        {
            _exit = exit;

            enter();
        }

        public void Dispose()
        {
            // Each Dispose call runs exit again, because nothing records that it already ran.
            _exit();
        }
    }
}
