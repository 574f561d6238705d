// Stands in for UnityEngine.Social and UnityEngine.SocialPlatforms (Google Play sign-in): the local user never gets authenticated.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string id { get; }
		string userName { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine
{
	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public string id { get { return string.Empty; } }
			public string userName { get { return string.Empty; } }
			public bool authenticated { get { return false; } }

			public void Authenticate(Action<bool> callback) {
				// Always reports failure, unlike a real platform sign-in.
				callback(false);
			}
		}

		static ILocalUser user = new LocalUser();

		public static ILocalUser localUser { get { return user; } }
	}
}
