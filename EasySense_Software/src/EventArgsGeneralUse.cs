/*
 * Event arguments with six integer slots, four float slots and one more integer slot, all set to
 * zero by the constructor so callers can fill them.
 */
using System;
using System.Windows.Forms;
using CalroVan;

namespace EasySense_Software
{
    public class EventArgsGeneralUse : EventArgs
    {
        public int nP0, nP1, nP2, nP3, nP4, nP5;
        public float fP6, fP7, fP8, fP9;
        public int nP10;
        public EventArgsGeneralUse()
        {
            nP0 = nP1 = nP2 = nP3 = nP4 = nP5 = 0;
            fP6 = fP7 = fP8 = fP9 = 0;
            nP10 = 0;
        }
    }
}
