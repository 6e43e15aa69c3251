/*
 * Keeps the one signed-in user for the process. Login checks a name and password against
 * UsersRepository and stores the matching record. ExternalLogin stores a built admin record. The
 * other properties read the stored record, and null means nobody is signed in.
 */
namespace TELLENOR
{
	public class LoginService
	{
		UserDetails user;

		private static LoginService instance;
		LoginService()
		{

		}
		public static LoginService Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LoginService();
				}

				return instance;
			}
		}

		public bool Login(string userName, string password)
		{
			using (var repository = new UsersRepository())
			{
				var user = repository.Load(userName);
				if (user == null)
					return false;

				if (user.Password != password)
					return false;

				// The stored user is replaced only on success, so a failed attempt leaves any
				// earlier login in place.
				this.user = user;
				return true;
			}
		}

		public void ExternalLogin(string userName)
		{
			user = new UserDetails()
			{
				Comments = "" ,
				FirstName = "",
				IsAdmin = true,
				LastName = "",
				LoginName = userName,
				Password = "",
				Permissions = new System.Collections.Generic.List<int>(),
				UserId = -1
			};

		}

		public UserDetails User { get { return user; } }

		public bool IsLoggedIn { get { return user != null; } }
		public string UserName
		{
			get
			{
				if (user == null)
					return null;

				return user.LoginName;
			}
		}
	}
}
