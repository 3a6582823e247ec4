/*
 * Declares an HtmlImportOp subclass that adds no members of its own.
 */
namespace CalvoTia.HT
{
    internal class CImg : HtmlImportOp
    {
        /// <summary>
        /// Only passes the window to the base constructor.
        /// </summary>
        internal CImg(HtmlWindow htmlWindow) : base(htmlWindow)
        {
        }
    }
}
