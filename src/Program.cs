/*
 * Starts the program and runs a Main form until it closes.
 */
using System;
using System.Windows.Forms;

namespace PremiumMembershipOffer
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Main());
        }
    }
}
