using System.Text;

namespace GunStrider
{
    /// <summary>
    /// Bits of GunLocalData.BitFlags (0..63). The low 32 bits are settings; the tutorial guides
    /// are bits 32-59, which the developer commands reset and complete as a block.
    /// </summary>
    public enum LocalBitFlags
    {
        Valid = 0,
        NoSound = 1,
        NoBgm = 2,
        NoPush = 3,

        Guide_StageMode = 32,
        Guide_RankingMode = 33,
        Guide_RankingButtonNoti = 34,
        Guide_EnemyAppear = 35,
        Guide_EnemyBalance = 36,
        Guide_EnemyTanker = 37,
        Guide_Npc = 38,
        Guide_SkillShot = 39,
        Guide_BulletTime = 40,
        Guide_EnemyKill = 41,
    }

    public enum PlatformType
    {
        AppStore,
    }

    /// <summary>
    /// A platform user id qualified by its platform, e.g. "FB:1234".
    /// </summary>
    public static class PlatformId
    {
        public const string kGPG = "GPG";
        public const string kFB = "FB";
        public const string Separator = ":";

        public static string Merge(string platform, string id)
        {
            return platform + Separator + id;
        }

        public static string Merge(PlatformType platform, string id)
        {
            return Merge(platform.ToString(), id);
        }
    }

    public static class UserNameValidator
    {
        public const int MaxLength = 12;

        /// <summary>
        /// Keeps letters, digits, spaces, '_' and '-' (no NGUI markup or symbols) and cuts the name to
        /// MaxLength. invalid tells whether anything was taken out. Spaces are not trimmed, as
        /// the input is cleaned while it is typed.
        /// </summary>
        public static string Validate(string name, out bool invalid)
        {
            invalid = false;
            if (name == null)
                return null;
            var sb = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                bool legal = char.IsLetterOrDigit(c) || c == ' ' || c == '_' || c == '-';
                if (legal && sb.Length < MaxLength)
                    sb.Append(c);
                else
                    invalid = true;
            }
            return sb.ToString();
        }

        public static string Validate(string name)
        {
            bool invalid;
            return Validate(name, out invalid);
        }
    }

    public static class App
    {
        public const string APP_BUNDLE_ID = "com.example.game";
    }

    public static class GunServer
    {
        // Error codes the server sends to a login.
        public enum LoginError
        {
            VERSION = 1,
        }
    }

    // Error codes the client makes for a request that got no error code from the server.
    public enum ResponseError
    {
        ERR_UNKNOWN = -1000,
        ERR_NOCONNECT_INTERNET = -999,
        ERR_DATASERVER_CONNCETFAIL = -998,
    }
}
