using System;
using Ionic.Zlib;

namespace Tallafen.Community
{
    /**
     * ユーザ間フレンド
     */
    public class UserFriend
    {
        public Int32 id;

        public String nm;

        public User user;

        public UserFriend() { }

        /// <summary>
        /// The nested user is read only when a "user" key exists, and is then read from "user".
        /// </summary>
        public static UserFriend CreateByJson(JSONInStream stream)
        {
            UserFriend uf = new UserFriend();

            stream.Content("id", out uf.id);
            if (stream.Has("user"))
            {
                uf.user = User.CreateByJson(stream.Start("user"));
                stream.End();
            }

            return uf;
        }
    }

}
