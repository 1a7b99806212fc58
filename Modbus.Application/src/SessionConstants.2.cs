/*
 * Provides five fixed key strings, each returning exactly its own property name, so every caller
 * uses one shared spelling for these keys.
 */
namespace Modbus.Application
{
    public static class SessionConstants
    {
        public static string CommentBoxHeight {  get { return "CommentBoxHeight"; } }
        public static string ColumnSortDirection {  get { return "ColumnSortDirection"; } }
        public static string LastEditedTag {  get { return "LastEditedTag"; } }
        public static string TagAddressFormat {  get { return "TagAddressFormat"; } }
        public static string EditedTagFormat {  get { return "EditedTagFormat"; } }
    }
}
