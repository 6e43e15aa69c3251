/*
 * Holds a user account and answers capability checks. Each Can property is true when the user is
 * an admin or when Permissions holds the numeric value of the matching UserPermission.
 */
using System.Collections.Generic;
namespace TELLENOR
{
	public class UserDetails
	{
		public int UserId { get; set; }
		public string LoginName { get; set; }
		public string Password { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Comments { get; set; }

		public bool IsAdmin { get; set; }
		public List<int> Permissions { get; set; }

		public bool CanOpenDesigner { get { return CheckPermission(UserPermission.OpenDesigner); } }
		public bool CanOpenProduction { get { return CheckPermission(UserPermission.OpenProduction); } }
		public bool CanPrint { get { return CheckPermission(UserPermission.Printing);	} }
		public bool CanCaptureAndSaveImage { get { return CheckPermission(UserPermission.CaptureAndSaveImage); } }
		public bool CanExportData { get { return CheckPermission(UserPermission.Export); } }
		public bool CanImportData { get { return CheckPermission(UserPermission.Import); } }
		public bool CanAddRecords { get { return CheckPermission(UserPermission.AddRecords); } }
		public bool CanEditRecords { get { return CheckPermission(UserPermission.EditRecords); } }
		public bool CanDeleteRecords { get { return CheckPermission(UserPermission.DeleteRecords); } }

		private bool CheckPermission(UserPermission p)
		{
			// Admin short-circuits the check. A null Permissions list gives a non-admin no rights.
			// A list holding only Printing's value makes CanPrint true and every other Can
			// property false.
			return IsAdmin || (Permissions != null && Permissions.Contains((int) p));
		}
	}
}
