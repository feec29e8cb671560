/*
 * Possible alignments for a tab button: top or bottom.
 */
namespace RMSLib.AppUI
{
     public enum TabButtonAlignment { Top, Bottom };
}
