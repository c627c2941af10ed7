// Stands in for the Unity Channel store layer (UnityEngine.Store) and its app settings asset
// (AppStoresSupport.AppStoreSettings): the login succeeds as a local user once initialized.
namespace UnityEngine.Store
{
    public class AppInfo
    {
    }

    public class UserInfo
    {
        public string userId;
    }

    public interface ILoginListener
    {
        void OnInitialized();
        void OnInitializeFailed(string message);
        void OnLogin(UserInfo userInfo);
        void OnLoginFailed(string message);
    }

    public static class StoreService
    {
        private static AppInfo initializedApp;

        public static void Initialize(AppInfo appInfo, ILoginListener listener)
        {
            if (appInfo == null)
            {
                listener.OnInitializeFailed("no app info");
                return;
            }
            initializedApp = appInfo;
            listener.OnInitialized();
        }

        public static void Login(ILoginListener listener)
        {
            if (initializedApp == null)
            {
                listener.OnLoginFailed("store service not initialized");
                return;
            }
            // Login succeeds at once with the fixed id "local"; the real store service signs the
            // player in through the store itself.
            listener.OnLogin(new UserInfo { userId = "local" });
        }
    }
}

namespace AppStoresSupport
{
    public class AppStoreSettings : UnityEngine.ScriptableObject
    {
        public UnityEngine.Store.AppInfo getAppInfo()
        {
            return new UnityEngine.Store.AppInfo();
        }
    }
}
