/*
 * Registers this device's push token with the server for the current user. The last registered
 * token and user id are kept in savedToken.json, so the API is called only when either one
 * changes. A failed attempt calls Register again without awaiting it, until the shared retry
 * counter reaches five.
 */
using PCLStorage;
using Plugin.PushNotification;

namespace PrinoVia.Core.NotificationCore
{
    public class PushNotificationHelper
    {
        /// <summary>
        /// Nothing here resets this counter, so the limit of five counts retries made across all
        /// calls.
        /// </summary>
        public static int registerRetry = 0;
        public async static void Register()
        {
            // The plugin is asked to register only when it has no token yet; the token is read
            // again below.
            if (string.IsNullOrEmpty(CrossPushNotification.Current.Token))
                await CrossPushNotification.Current.RegisterForPushNotifications();

            string token = "";
            if (!string.IsNullOrEmpty(token = CrossPushNotification.Current.Token))
            {
                NotificationTokenClass tokenClass = (NotificationTokenClass)await StorageCore.GenericGetObject("savedToken.json", FileSystem.Current.LocalStorage, typeof(NotificationTokenClass));
                if (tokenClass != null)
                {
                    // A matching token and user id mean the server already has this pairing, so
                    // nothing is sent.
                    if (tokenClass.token != token || tokenClass.usuarioId != App.thisUser.id)
                    {
                        tokenClass.token = token;
                        tokenClass.usuarioId = App.thisUser.id;
                        if ((await App.apiHelper.RegisterDevice(tokenClass)).IsSuccess)
                        {
                            // The record is saved only after the server accepts it, so after a
                            // failed send the old record stays and a later call tries again.
                            await StorageCore.GenericSaveObject(tokenClass, "savedToken.json", FileSystem.Current.LocalStorage, typeof(NotificationTokenClass));
                        }
                        else if (registerRetry < 5)
                        {
                            registerRetry++;
                            Register();
                        }
                    }
                }
                else
                {
                    NotificationTokenClass newToken = new NotificationTokenClass();
                    newToken.token = token;
                    newToken.usuarioId = App.thisUser.id;

                    if ((await App.apiHelper.RegisterDevice(newToken)).IsSuccess)
                    {
                        await StorageCore.GenericSaveObject(newToken, "savedToken.json", FileSystem.Current.LocalStorage, typeof(NotificationTokenClass));
                    }
                    else
                    {
                        if (registerRetry < 5)
                        {
                            registerRetry++;
                            Register();
                        }
                    }
                }
            }
            else if (registerRetry < 5)
            {
                // Still no token after asking the plugin to register, so another attempt is made.
                registerRetry++;
                Register();
            }
        }
    }
}
