/*
 * Supplies the fixed keys under which editor views store per-model values in session storage.
 */
namespace Modbus.Application;

public static class SessionConstants
{
	public static string CommentBoxHeight => "CommentBoxHeight";
	public static string ColumnSortDirection => "ColumnSortDirection";

	public static string LastEditedTag => "LastEditedTag";

	public static string TagAddressFormat => "TagAddressFormat";
	public static string EditedTagFormat => "EditedTagFormat";
}
