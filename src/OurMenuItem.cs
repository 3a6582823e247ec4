using System.Windows.Forms;


namespace CalvoTia.HT
{
    //
    // little class derived from MenuItem that carries the cmdId of the item:
    //
    class OurMenuItem : MenuItem
    {
        /// <summary>
        /// Unset entries keep the default 0, so identifiers should be nonzero.
        /// </summary>
        internal int CmdId;
    }

}
