// The handlers and senders name this one opcode table under several names.
global using Opcodes = Fenmevan.Network.Op;
global using Client = Fenmevan.Network.Op;
global using PacketDefinitions = Fenmevan.Network.Op;
global using PacketOp = Fenmevan.Network.Op;
global using ClientPackets = Fenmevan.Network.Op;
global using CPTypes = Fenmevan.Network.Op;

using System;
using System.Collections.Generic;
using System.Reflection;

namespace Fenmevan.Network
{
    /// <summary>
    /// The opcodes of the login, channel and chat connections. [Size(n)] marks a fixed packet whose
    /// whole frame (opcode, body and 2-byte checksum) is n bytes. An opcode without it is variable:
    /// its frame carries its total size in the short after the opcode.
    /// </summary>
    public static class Op
    {
        /// <summary>
        /// What GetSize returns for a variable opcode; larger than any fixed frame.
        /// </summary>
        public const int MAX_VARIETY = short.MaxValue;

        // Pings: a bare opcode, no checksum.
        [Size(2)] public const short CP_PING = 1;
        [Size(2)] public const short SP_PING = 2;

        // Client to login server (CP_NAMELOCK also goes to the channel server, and so do
        // CP_UPDATE_PASSWORD, CP_UPDATE_EMAIL and CP_VERIFICATION_EMAIL made in game; CP_CLOSE to any).
        [Size(22)] public const short CP_VERSION = 10;
        /// <summary>
        /// The frame size counts the 2-byte opcode and the 2-byte checksum, so a body holds the
        /// size minus 4. Here 5 - 4 leaves one body byte.
        /// </summary>
        [Size(5)] public const short CP_GET_LANGUAGE = 11;
        [Size(22)] public const short CP_CHECK_UPDATED_FILES = 12;
        [Size(16)] public const short CP_GET_PURCHASES = 13; // PlayerDialog sends it as 13
        /// <summary>
        /// CP_LOGIN and CP_CREATEACCOUNT share a 132-byte frame, so each carries a 128-byte body
        /// (132 - 4). CP_CHANNEL_CONNECT further down has the same size.
        /// </summary>
        [Size(132)] public const short CP_LOGIN = 14;
        [Size(132)] public const short CP_CREATEACCOUNT = 15;
        [Size(60)] public const short CP_RECOVER_PASSWORD = 16;
        /// <summary>
        /// A size of 4 is only the opcode and the checksum, an empty body. CP_LOGIN_FINALIZED,
        /// CP_VERIFICATION_EMAIL and CP_CLOSE below are also empty, and so are most channel opcodes
        /// marked 4.
        /// </summary>
        [Size(4)] public const short CP_GET_CHARACTER_LIST = 17;
        [Size(37)] public const short CP_CREATE_HERO = 18;
        [Size(88)] public const short CP_DELETE_HERO = 19;
        [Size(5)] public const short CP_GET_CHARACTER = 20;
        [Size(4)] public const short CP_LOGIN_FINALIZED = 21;
        [Size(17)] public const short CP_CHANGE_HERO_NAME = 22;
        [Size(68)] public const short CP_UPDATE_PASSWORD = 23;
        [Size(68)] public const short CP_UPDATE_EMAIL = 24;
        [Size(4)] public const short CP_VERIFICATION_EMAIL = 25;
        /// <summary>
        /// CP_NAMELOCK has no Size, so GetSize returns MAX_VARIETY for it. The reader must then
        /// take the frame length from the short that follows the opcode. SP_NAMELOCK, by contrast,
        /// is a fixed 6-byte frame.
        /// </summary>
        public const short CP_NAMELOCK = 26;
        [Size(4)] public const short CP_CLOSE = 27;

        // Login server to client (SP_MESSAGE and SP_LOGOUT also come from the channel server).
        [Size(5)] public const short SP_VERSION_RESPONSE = 101;
        /// <summary>
        /// SP_UPDATE_FILES, SP_RETURN_LANGUAGE, SP_LOGINOK and SP_CHARACTER_LIST are variable. The
        /// login server's replies mix fixed and variable frames freely, and the lookup treats both
        /// kinds alike.
        /// </summary>
        public const short SP_UPDATE_FILES = 102;
        public const short SP_RETURN_LANGUAGE = 103;
        public const short SP_LOGINOK = 104;
        /// <summary>
        /// The SS_ prefix does not matter to the tables. Only the constant's type and value are
        /// read, and GetName returns this exact name.
        /// </summary>
        [Size(4)] public const short SS_ACCOUNTCREATEOK = 105;
        public const short SP_CHARACTER_LIST = 106;
        [Size(72)] public const short SP_NEW_HERO = 107;
        [Size(26)] public const short SP_RETURN_HERO = 108;
        [Size(16)] public const short SP_SERVER_ENTRY = 109;
        [Size(6)] public const short SP_NAMELOCK = 110;
        [Size(5)] public const short SP_MESSAGE = 111;
        [Size(5)] public const short SP_LOGOUT = 112;

        // Client to channel server. SP_REFUND is sent by the client too.
        [Size(132)] public const short CP_CHANNEL_CONNECT = 3101;
        [Size(4)] public const short CP_GAME_READY = 3102;
        [Size(4)] public const short CP_GAME_READY_OK = 3103;
        [Size(7)] public const short CP_MOVE_PC = 3104;
        [Size(5)] public const short CP_ROTATE = 3105;
        [Size(5)] public const short CP_EMOTE = 3106;
        [Size(7)] public const short CP_INC_STAT = 3107;
        [Size(9)] public const short CP_ATTACK = 3108;
        [Size(6)] public const short CP_ACTIVATE_SKILL = 3109;
        [Size(8)] public const short CP_ACTIVATE_SKILL_POS = 3110;
        [Size(8)] public const short CP_OPEN_LOOT = 3111;
        [Size(8)] public const short CP_CLOSE_LOOT = 3112;
        /// <summary>
        /// CP_LOOT_ITEMS is variable, while its neighbours CP_OPEN_LOOT and CP_CLOSE_LOOT are fixed
        /// at 8 bytes. A 4-byte body for those two follows from 8 - 4.
        /// </summary>
        public const short CP_LOOT_ITEMS = 3113;
        [Size(9)] public const short CP_EQUIP_ITEM = 3114;
        [Size(10)] public const short CP_USE_ITEM = 3115;
        [Size(5)] public const short CP_UNEQUIP_ITEM = 3116;
        /// <summary>
        /// CP_VALIDATE_PURCHASE is variable. Its frame length is read from its header, not from
        /// this table.
        /// </summary>
        public const short CP_VALIDATE_PURCHASE = 3117;
        [Size(7)] public const short CP_ACQUIRE_SPELL = 3118;
        [Size(6)] public const short CP_LEVEL_SPELL = 3119;
        [Size(4)] public const short CP_RESPAWN = 3120;
        [Size(4)] public const short CP_REVIVE = 3121;
        [Size(4)] public const short CP_REVIVE_POTION = 3122;
        [Size(5)] public const short CP_REVIVE_TIME = 3123;
        [Size(12)] public const short CP_DESTROY_ITEM = 3124;
        [Size(9)] public const short CP_SET_TARGET = 3125;
        [Size(4)] public const short CP_WARP_OK = 3126;
        [Size(8)] public const short CP_REQ_TRADE = 3127;
        public const short CP_OFFER = 3128;
        public const short CP_UPDATE_SETTINGS = 3129; // SettingsHelper sends it as 3129
        [Size(4)] public const short CP_COMPLETE_TRADE = 3130;
        [Size(4)] public const short CP_REQ_TRADE_CANCEL = 3131;
        [Size(8)] public const short CP_PC_HEAL = 3132;
        [Size(24)] public const short CP_BEFRIEND = 3133;
        [Size(12)] public const short CP_UNFRIEND = 3134;
        [Size(12)] public const short CP_EMBED_RUNE = 3135;
        [Size(10)] public const short CP_REMOVE_RUNE = 3136;
        [Size(11)] public const short CP_UPGRADE_RUNE = 3137;
        [Size(10)] public const short CP_ENGRAVE_RUNE = 3138;
        [Size(5)] public const short CP_ASSIGN_QUEST = 3139;
        [Size(8)] public const short CP_GET_REVIVETIME = 3140;
        [Size(5)] public const short CP_BOSS_READY = 3141;
        [Size(4)] public const short CP_BOSS_FIGHTEND_OK = 3142;
        [Size(5)] public const short CP_BOSS_DIFFICULTY = 3143;
        [Size(5)] public const short CP_RESET = 3144;
        [Size(5)] public const short CP_RESET_STAT = 3145;
        [Size(12)] public const short CP_DEPOSIT_ITEM = 3146;
        [Size(12)] public const short CP_WITHDRAW_ITEM = 3147;
        [Size(12)] public const short CP_MAP_ACTION = 3148;
        [Size(4)] public const short CP_GET_TIME = 3149;
        [Size(4)] public const short CP_GMWARP = 3150;
        /// <summary>
        /// CP_DIALOG, CP_SELL_ITEMS and CP_RETURN_PACKETS carry no Size, so each one's length
        /// travels in its own frame.
        /// </summary>
        public const short CP_DIALOG = 3151;
        public const short CP_SELL_ITEMS = 3152;
        [Size(12)] public const short CP_BUY_ITEM = 3153;
        public const short CP_RETURN_PACKETS = 3154;
        [Size(10)] public const short CP_PRIVATE_WARP = 3155;
        [Size(4)] public const short CP_GET_BESTIARY = 3156;
        [Size(4)] public const short CP_GET_LB = 3157;
        [Size(4)] public const short CP_GET_ACHIEVEMENTS = 3158;
        [Size(16)] public const short CP_GET_PLAYER_APPEARANCE = 3159;
        [Size(8)] public const short CP_GET_STATS = 3160;
        [Size(21)] public const short CP_CHANGE_APPEARANCE = 3161;
        [Size(8)] public const short CP_INVITE_PARTY_MEMBER = 3162;
        [Size(8)] public const short CP_RESCIND_PARTY_INVITE = 3163;
        [Size(12)] public const short CP_KICK_PARTY_MEMBER = 3164;
        [Size(8)] public const short CP_ACCEPT_PARTY_INVITE = 3165;
        [Size(8)] public const short CP_REJECT_PARTY_INVITE = 3166;
        [Size(16)] public const short CP_PLAYER_MODERATION = 3167; // PlayerDialog sends it as 3167
        [Size(20)] public const short CP_REASSIGN_PARTY_CAPTAIN = 3168;
        [Size(5)] public const short CP_REQUEST_CAPTAIN_RESPONSE = 3169;
        [Size(9)] public const short CP_GET_BOSS_INFO = 3170;
        /// <summary>
        /// SP_REFUND keeps its SP_ name although it sits with the client-to-channel opcodes.
        /// Lookups key only on the number 3171, so the name has no effect on sizing.
        /// </summary>
        [Size(24)] public const short SP_REFUND = 3171;
        public const short CP_ERROR = 3172;
        [Size(16)] public const short CP_BOT = 3173;
        public const short CP_BAN = 3174;
        [Size(17)] public const short CP_KICK_PLAYER = 3175;
        [Size(17)] public const short CP_PROMOTE = 3176;
        [Size(12)] public const short CP_GET_RAP_SHEET = 3177;
        /// <summary>
        /// At 280 bytes this is the largest fixed frame in the table, a 276-byte body. It stays far
        /// below MAX_VARIETY (32767), which keeps that sentinel apart from every real size.
        /// </summary>
        [Size(280)] public const short CP_REVOKE_OFFENSE = 3178;
        [Size(24)] public const short CP_GET_SINGLE_OFFENSE = 3179;
        /// <summary>
        /// The different naming style does not matter. Every public const short field is
        /// registered, whatever its name.
        /// </summary>
        [Size(16)] public const short C2S_GM_SpawnEnemy_Req = 3180;
        [Size(18)] public const short CP_CHANNEL_WARP_VIA_NAME = 3181;
        // The channel chat commands: each row of the commands data names one of these, or CP_KICK_PLAYER,
        // CP_PROMOTE, CP_BOT or C2S_GM_SpawnEnemy_Req for /kick, /promote, /bot and /spawn.
        [Size(16)] public const short CP_FIND = 3182;
        /// <summary>
        /// The command opcodes for /find, /abuse, /warptome, /warpmeto and /dkick all use a 16-byte
        /// frame, so each carries a 12-byte body.
        /// </summary>
        [Size(16)] public const short CP_ABUSE = 3183;
        [Size(16)] public const short CP_WARPTOME = 3184;
        [Size(16)] public const short CP_WARPMETO = 3185;
        [Size(16)] public const short CP_DKICK = 3186;
        [Size(10)] public const short CP_WARP = 3187;
        [Size(22)] public const short CP_GIVE = 3188;
        [Size(18)] public const short CP_LEVEL = 3189;
        [Size(18)] public const short CP_PVP = 3190;
        [Size(5)] public const short CP_HIDE = 3191;
        /// <summary>
        /// CP_BUYNUM is the only variable opcode in the command block. CP_ONLINE and CP_MODLIST
        /// after it are empty 4-byte frames.
        /// </summary>
        public const short CP_BUYNUM = 3192;
        [Size(4)] public const short CP_ONLINE = 3193;
        [Size(4)] public const short CP_MODLIST = 3194;

        // Channel server to client.
        public const short SP_CHANNEL_CONNECT_OK = 3301;
        [Size(4)] public const short SP_GAME_READY = 3302;
        [Size(84)] public const short SP_UPDATE_CHARACTER = 3303;
        [Size(78)] public const short SP_RETURN_PLAYER_APPEARANCE = 3304;
        [Size(27)] public const short SP_PLAYER_APPEARANCE_CHANGED = 3305;
        [Size(10)] public const short SP_MOUNT = 3306;
        public const short SP_RETURN_PC_DETAILS = 3307;
        [Size(14)] public const short SP_BAN = 3308;
        [Size(5)] public const short SP_HUD_MESSAGE = 3309;
        /// <summary>
        /// SP_ENTER_PC is a 93-byte frame, an 89-byte body, and the largest fixed server packet in
        /// the channel range.
        /// </summary>
        [Size(93)] public const short SP_ENTER_PC = 3310;
        [Size(9)] public const short SP_LEAVE_PC = 3311;
        [Size(12)] public const short SP_LUNGE = 3312;
        [Size(5)] public const short SP_IMMOBILIZE = 3313;
        [Size(7)] public const short SP_CONSTRUCT = 3314;
        [Size(11)] public const short SP_PLAYERSLIDE = 3315;
        [Size(12)] public const short SP_MOVE_DIR = 3316;
        [Size(9)] public const short SP_ROTATE = 3317;
        [Size(8)] public const short SP_PC_MOVE_STOP = 3318;
        [Size(10)] public const short SP_EMOTE = 3319;
        [Size(7)] public const short SP_PK_POINTS = 3320;
        [Size(44)] public const short SP_ENTER_MONSTER = 3321;
        public const short SP_ENTER_NPC = 3322;
        [Size(19)] public const short SP_ATTACK_HIT = 3323;
        [Size(14)] public const short SP_ATTACK_MISS = 3324;
        [Size(6)] public const short SP_SPELL_ACTIVATE_OK = 3325;
        [Size(8)] public const short SP_SPELL_ACTIVATE_FAIL = 3326;
        [Size(11)] public const short SP_ANIMATION = 3327;
        [Size(9)] public const short SP_ANIMATION2 = 3328;
        [Size(13)] public const short SP_ANIMATION3 = 3329;
        [Size(9)] public const short SP_CHARACTER_ANIMATION = 3330;
        [Size(9)] public const short SP_TILE_WARNING = 3331;
        [Size(15)] public const short SP_TIMED_ANIMATION = 3332;
        [Size(8)] public const short SP_DEAD = 3333;
        [Size(18)] public const short SP_PC_DEAD = 3334;
        [Size(8)] public const short SP_SET_TARGET = 3335;
        [Size(8)] public const short SP_EXP_UP = 3336;
        [Size(16)] public const short SP_PC_LEVELUP = 3337;
        [Size(12)] public const short SP_MAX_EXP_CHANGED = 3338;
        public const short SP_ADD_LOOT = 3339;
        [Size(8)] public const short SP_REMOVE_LOOT = 3340;
        public const short SP_ITEM_ADD = 3341;
        public const short SP_ATTACH_RUNE = 3342;
        [Size(9)] public const short SP_EQUIP_ITEM = 3343;
        [Size(5)] public const short SP_UNEQUIP_ITEM = 3344;
        [Size(12)] public const short SP_DESTROY_ITEM = 3345;
        [Size(7)] public const short SP_STAT_UPDATE = 3346;
        [Size(7)] public const short SP_DIST_STAT = 3347;
        [Size(11)] public const short SP_SET_POS = 3348;
        [Size(12)] public const short SP_MOVE_ZONE = 3349;
        [Size(16)] public const short SP_MOVE_ZONE_OK = 3350;
        [Size(11)] public const short SP_ADD_SPLAT = 3351;
        [Size(12)] public const short SP_ADD_TEMPORARY = 3352;
        [Size(11)] public const short SP_UPDATE_TEMPORARY = 3353;
        [Size(9)] public const short SP_REMOVE_TEMPORARY = 3354;
        [Size(10)] public const short SP_UPGRADE_SPLAT = 3355;
        [Size(4)] public const short SP_REVIVE_OK = 3356;
        [Size(13)] public const short SP_MODIFY_HP = 3357;
        [Size(12)] public const short SP_MODIFY_PARTYMEMBER_HP = 3358;
        [Size(11)] public const short SP_MODIFY_MP = 3359;
        [Size(16)] public const short SP_FRIEND_CONNECTED = 3360;
        [Size(16)] public const short SP_FRIEND_DISCONNECTED = 3361;
        [Size(4)] public const short SP_REQ_TRADE = 3362;
        [Size(4)] public const short SP_REQ_TRADE_OK = 3363;
        /// <summary>
        /// SP_OTHER_OFFER is variable, like CP_OFFER. The trade packets around it, such as
        /// SP_REQ_TRADE and SP_TRADE_OK, are empty 4-byte frames.
        /// </summary>
        public const short SP_OTHER_OFFER = 3364;
        [Size(4)] public const short SP_OFFERS_COMPLETE = 3365;
        [Size(4)] public const short SP_TRADE_OK = 3366;
        [Size(4)] public const short SP_CANCEL_TRADE = 3367;
        [Size(5)] public const short SP_PROMOTE_OK = 3368;
        [Size(8)] public const short SP_ABILITY = 3369;
        [Size(9)] public const short SP_SPELL = 3370;
        [Size(7)] public const short SP_SPELL_LEVEL_UP = 3371;
        [Size(6)] public const short SP_MAX_WEIGHT = 3372;
        [Size(5)] public const short SP_REVIVE_TIME = 3373;
        public const short SP_APPLY_CONDITION = 3374;
        [Size(11)] public const short SP_ADD_CONDITION = 3375;
        [Size(10)] public const short SP_REMOVE_CONDITION = 3376;
        [Size(8)] public const short SP_DIALOG = 3377;
        [Size(16)] public const short SP_QUEST_PASS = 3378;
        [Size(12)] public const short SP_QUEST_PASS2 = 3379;
        [Size(4)] public const short SP_CUSTOMS_DIALOG = 3380;
        public const short SP_BOSS_DIALOG = 3381;
        [Size(13)] public const short SP_RETURN_BOSS_READY = 3382;
        [Size(4)] public const short SP_SELL_DIALOG = 3383;
        public const short SP_BUY_DIALOG = 3384;
        [Size(5)] public const short SP_SKIN_DIALOG = 3385;
        [Size(12)] public const short SP_UPDATE_SPEED = 3386;
        [Size(6)] public const short SP_RETURN_ONLINE = 3387;
        /// <summary>
        /// SP_LB is variable, so its frame gives its own length. The leaderboard rows it holds are
        /// not limited by a table size.
        /// </summary>
        public const short SP_LB = 3388;
        public const short SP_RETURN_BESTIARY = 3389;
        [Size(4)] public const short SP_CLOSE = 3390;
        [Size(59)] public const short SP_STAT_RESET = 3391;
        [Size(14)] public const short SP_SPELL_RESET = 3392;
        public const short SP_SPELLS = 3393;
        [Size(4)] public const short SP_UPGRADE_ITEM_COMPLETE = 3394;
        public const short SP_RETURN_RAP_SHEET = 3395;
        public const short SP_RETURN_SINGLE_OFFENSE = 3396;
        public const short SP_RETURN_MOD_LIST = 3397;
        public const short SP_PLAYER_MODERATION = 3398;
        [Size(8)] public const short SP_NO_COMBAT = 3399;
        [Size(20)] public const short SP_RECEIVE_PARTY_INVITE = 3400;
        [Size(8)] public const short SP_RESCIND_PARTY_INVITE = 3401;
        [Size(8)] public const short SP_PARTY_INVITE_REJECTED = 3402;
        [Size(8)] public const short SP_PARTY_FULL = 3403;
        public const short SP_PARTY_MEMBERS = 3404;
        [Size(12)] public const short SP_KICK_PLAYER_PARTY = 3405;
        [Size(28)] public const short SP_ACCEPT_PARTY_OK = 3406;
        [Size(37)] public const short SP_PARTY_CONN_CHANGED = 3407;
        [Size(4)] public const short SP_REQUEST_CAPTAIN = 3408;
        [Size(10)] public const short SP_WORLDFILE_UPDATED = 3409;
        [Size(9)] public const short SP_RETURN_REVIVETIME = 3410;
        [Size(5)] public const short SP_BOSS_ESCAPE = 3411;
        [Size(4)] public const short SP_NO_REVIVE = 3412;
        public const short SP_RETURN_BOSS_INFO = 3413;
        public const short SP_BOSS_FIGHTEND = 3414;
        [Size(5)] public const short SP_BOSS_DIFFICULTY = 3415;
        [Size(6)] public const short SP_ACHIEVEMENT = 3416;
        [Size(60)] public const short SP_RETURN_ACHIEVEMENTS = 3417;
        [Size(6)] public const short SP_UPDATE_NUMMUS = 3418;
        public const short SP_PURCHASE_OK = 3419;
        public const short SP_PURCHASES = 3420;
        public const short SP_RETURN_BANK = 3421;
        [Size(9)] public const short SP_CHANGE_VISIBILITY = 3422;
        [Size(4)] public const short SP_DISCORD_KICK = 3423;
        [Size(8)] public const short SP_UNLOCK = 3424;
        [Size(9)] public const short SP_UPDATE_QS = 3425;
        public const short SP_BOTTERS = 3426;
        [Size(12)] public const short SP_GET_PACKETS = 3427;
        /// <summary>
        /// SP_RETURN_TIME is an 8-byte frame, a 4-byte body. It is the last opcode of the
        /// channel-to-client range, which runs 3301 to 3428.
        /// </summary>
        [Size(8)] public const short SP_RETURN_TIME = 3428;

        // Client to chat server. CP_BROADCAST and CP_TIME are the /broadcast and /time commands.
        [Size(68)] public const short CP_CHAT_CONNECT = 5001;
        [Size(12)] public const short CP_CHANGE_ROOM = 5002;
        [Size(8)] public const short CP_GET_CHAT_LIST = 5003;
        public const short CP_CHAT = 5004;
        public const short CP_PRIVATE_CHAT = 5005;
        [Size(16)] public const short CP_PRIVATE_ROOM = 5006;
        [Size(21)] public const short CP_MUTE = 5007;
        [Size(16)] public const short CP_UNMUTE = 5008;
        [Size(20)] public const short CP_JOIN_PARTY_CHAT = 5009;
        [Size(20)] public const short CP_DISBAND_PARTY_CHAT = 5010;
        [Size(32)] public const short CP_REASSIGN_PARTY_CHAT = 5011;
        /// <summary>
        /// CP_BROADCAST is variable, while CP_TIME is fixed at 8 bytes, a 4-byte body.
        /// </summary>
        public const short CP_BROADCAST = 5012;
        [Size(8)] public const short CP_TIME = 5013;

        // Chat server to client (SP_CHAT also comes from the channel server).
        [Size(4)] public const short SP_CHAT_CONNECT_OK = 5101;
        /// <summary>
        /// There is one table entry for SP_CHAT on both the chat and the channel connection,
        /// because the lookup uses only the number.
        /// </summary>
        public const short SP_CHAT = 5102;
        public const short SP_PRIVATE_CHAT = 5103;
        public const short SP_BROADCAST_CHAT = 5104;
        [Size(8)] public const short SP_JOIN_ROOM_OK = 5105;
        [Size(8)] public const short SP_LEAVE_ROOM_OK = 5106;
        public const short SP_ROOM_LIST = 5107;
        [Size(21)] public const short SP_PLAYER_JOINED_CHAT = 5108;
        [Size(21)] public const short SP_PLAYER_LEFT_CHAT = 5109;
        [Size(21)] public const short SP_PLAYER_CONN_CHANGED = 5110;
        /// <summary>
        /// SS_MESSAGE has the same 5-byte frame as SP_MESSAGE (111) but its own value, so the two
        /// are sized and named apart.
        /// </summary>
        [Size(5)] public const short SS_MESSAGE = 5111;
        [Size(9)] public const short SP_PRIVATE_ROOM_ID = 5112;
        public const short SP_SEND_NOTICE = 5113;

        /// <summary>
        /// Both tables are keyed by int, while the constants are short. A short opcode passed to
        /// GetSize or GetName widens to int without a cast.
        /// </summary>
        static readonly Dictionary<int, int> _sizes = new Dictionary<int, int>();
        static readonly Dictionary<int, string> _names = new Dictionary<int, string>();

        /// <summary>
        /// The static constructor runs once, before the first GetSize or GetName call. Both tables
        /// are therefore full before any lookup. A new opcode only needs to be declared as a public
        /// const short, with Size when it is fixed.
        /// </summary>
        static Op()
        {
            // Type.GetFields() with no binding flags returns only public fields. The private
            // dictionaries and the nested attribute class are never enumerated.
            foreach (var field in typeof(Op).GetFields())
            {
                // This check keeps only const short fields. MAX_VARIETY is a const int, and
                // unboxing its int value to short on the next line would throw
                // InvalidCastException.
                if (!field.IsLiteral || field.FieldType != typeof(short))
                    continue;
                // GetRawConstantValue returns the constant boxed as a short, which matches the
                // cast. The value is read without running any of the class's own code.
                var op = (short)field.GetRawConstantValue();
                // Indexer assignment overwrites rather than throws. If two constants shared a
                // value, the one enumerated last would win in both tables with no error.
                _names[op] = field.Name;
                // A missing attribute yields null, which falls back to MAX_VARIETY. For example,
                // CP_CLOSE stores 4 and CP_NAMELOCK stores 32767.
                _sizes[op] = field.GetCustomAttribute<SizeAttribute>()?.Value ?? MAX_VARIETY;
            }
        }

        /// <summary>
        /// The frame size of a fixed opcode, MAX_VARIETY for a variable one and 0 for an unknown one.
        /// </summary>
        public static int GetSize(int op)
        {
            // Callers can tell three cases apart. GetSize(27) returns 4, GetSize(26) returns
            // 32767, and GetSize(3) returns 0 because no constant has the value 3.
            return _sizes.TryGetValue(op, out int size) ? size : 0;
        }

        /// <summary>
        /// The opcode's constant name, or its number if the table has none.
        /// </summary>
        public static string GetName(int op)
        {
            // An opcode with no entry comes back as its number, so GetName(9999) returns "9999"
            // rather than failing.
            return _names.TryGetValue(op, out string name) ? name : op.ToString();
        }

        /// <summary>
        /// Restricting the attribute to fields makes Size a compile error anywhere else. Because
        /// AllowMultiple is false by default, a field holds at most one Size, and
        /// GetCustomAttribute never finds two.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        class SizeAttribute : Attribute
        {
            /// <summary>
            /// Value is the whole frame length, opcode and checksum included, not the body length.
            /// Size(2) on the pings is therefore the opcode alone.
            /// </summary>
            public int Value { get; }

            public SizeAttribute(int value)
            {
                Value = value;
            }
        }
    }
}
