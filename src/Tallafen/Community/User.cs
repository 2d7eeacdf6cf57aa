/*
 * Plain record of one user. CreateByJson reads the id, nm, lv and apl keys of the current JSON
 * object into a new instance.
 */
using System;
using Ionic.Zlib;

namespace Tallafen.Community
{
    /**
     * ユーザ
     */
    public class User
    {
        public Int32 id;
        public String nm;
        public Int32 lv;
        public String apl;

        public User() { }

        public static User CreateByJson(JSONInStream stream)
        {
            User u = new User();

            stream.Content("id", out u.id);
            stream.Content("nm", out u.nm);
            stream.Content("lv", out u.lv);
            stream.Content("apl", out u.apl);
            return u;
        }
    }
}
