// Stand-in for the Facebook SDK for Unity (Facebook.Unity): sign-in, the Graph API calls the game
// makes (its friends, pictures), app links and app invites. No real sign-in: one local user with a
// token and a few friends come from facebook.json (beside this assembly; a facebook.json in
// Application.persistentDataPath wins). In that file "cancelLogin": true makes the login dialog
// come back cancelled, and "appLink" is the link the app was opened from ("" for none). A login is
// kept in persistentDataPath, as the SDK keeps its access token, so the next start restores it.
// Every answer comes at the next frame; pictures are blank textures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public interface IAppLinkResult : IResult
    {
        string Url { get; }
    }

    public interface IAppInviteResult : IResult { }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
    }

    internal sealed class Result : ILoginResult, IGraphResult, IAppLinkResult, IAppInviteResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public Texture2D Texture { get; set; }
        public string Url { get; set; }
    }

    public static class FB
    {
        private sealed class Person
        {
            public string id;
            public string name;
            public string token;
        }

        private sealed class Data
        {
            public Person user;
            public List<Person> friends = new List<Person>();
            public bool cancelLogin;
            public string appLink = "";
        }

        private static Data _data;

        private static string SessionFile { get { return Path.Combine(Application.persistentDataPath, "facebook-session.txt"); } }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        /// <summary>
        /// Reads the data file and restores a login kept from an earlier run.
        /// </summary>
        public static void Init(InitDelegate onInitComplete)
        {
            var file = Path.Combine(Application.persistentDataPath, "facebook.json");
            if (!File.Exists(file)) file = Path.Combine(Path.GetDirectoryName(typeof(FB).Assembly.Location), "facebook.json");
            _data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(file));
            AccessToken.CurrentAccessToken = File.Exists(SessionFile) && File.ReadAllText(SessionFile) == _data.user.token
                ? new AccessToken(_data.user.token, _data.user.id)
                : null;
            Debug.Log("[Facebook] Init" + (IsLoggedIn ? ", login restored for " + _data.user.name : ""));
            EngineRuntime.Post(() => onInitComplete());
        }

        /// <summary>
        /// Signs in the local user, unless the data file says the player cancels the dialog.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            var result = new Result();
            if (_data.cancelLogin)
            {
                Debug.Log("[Facebook] Login cancelled");
                result.Cancelled = true;
                result.RawResult = "{\"cancelled\":true}";
            }
            else
            {
                Debug.Log("[Facebook] Login " + _data.user.name + " (" + string.Join(",", permissions) + ")");
                AccessToken.CurrentAccessToken = new AccessToken(_data.user.token, _data.user.id);
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(SessionFile, _data.user.token);
                result.RawResult = JsonConvert.SerializeObject(new { access_token = _data.user.token, user_id = _data.user.id });
            }
            EngineRuntime.Post(() => callback(result));
        }

        public static void LogOut()
        {
            Debug.Log("[Facebook] Logout");
            AccessToken.CurrentAccessToken = null;
            File.Delete(SessionFile);
        }

        /// <summary>
        /// Answers "me/friends" (needs a login) and "{id}/picture" (a blank texture); any other
        /// query is an error.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            var path = query.Split('?')[0].Split('/');
            var result = new Result();
            if (path.Length == 2 && path[0] == "me" && path[1] == "friends")
            {
                if (!IsLoggedIn)
                {
                    result.Error = "An active access token must be used to query information about the current user.";
                }
                else
                {
                    result.ResultDictionary = new Dictionary<string, object>
                    {
                        { "data", _data.friends.Select(f => (object)new Dictionary<string, object> { { "id", f.id }, { "name", f.name } }).ToList() }
                    };
                    result.RawResult = JsonConvert.SerializeObject(result.ResultDictionary);
                }
            }
            else if (path.Length == 2 && path[1] == "picture" && path[0].Length > 0)
            {
                result.Texture = new Texture2D(128, 128) { name = "picture " + path[0] };
            }
            else
            {
                result.Error = "Unsupported query " + query;
            }
            EngineRuntime.Post(() => callback(result));
        }

        /// <summary>
        /// The link the app was opened from, or null.
        /// </summary>
        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            var result = new Result { Url = string.IsNullOrEmpty(_data.appLink) ? null : _data.appLink };
            result.RawResult = JsonConvert.SerializeObject(new { url = result.Url });
            EngineRuntime.Post(() => callback(result));
        }

        public static class Mobile
        {
            /// <summary>
            /// Prints the invite, as if the player sent it to every friend.
            /// </summary>
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback)
            {
                Debug.Log("[Facebook] App invite " + appLinkUrl + " to " + string.Join(", ", _data.friends.Select(f => f.name)));
                var result = new Result { RawResult = "{\"didComplete\":true}" };
                EngineRuntime.Post(() => callback(result));
            }
        }
    }
}
