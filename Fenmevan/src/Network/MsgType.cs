/*
 * Numbered message codes backed by System.Byte, so each value fits in one byte and the named
 * values here run from 0x00 to 0x3E. A cast from any byte outside the named set still yields a
 * MsgType without error; it just has no name.
 */
using System;

namespace Fenmevan.Network
{
    public enum MsgType : System.Byte
    {
        /// <summary>
        /// Text is 0, which is also default(MsgType), so a field that was never set reads as Text.
        /// </summary>
        Text = 0x0,
        /// <summary>
        /// Members with suffixes 1 and 2 are distinct values despite sharing wording, here 0x01 and
        /// 0x02; the same holds for CannotDeleteCharacter at 0x0A and 0x0D and AccountBlocked at
        /// 0x15 and 0x16.
        /// </summary>
        UsernameOrPasswordIncorrect1 = 0x01,
        UsernameOrPasswordIncorrect2 = 0x02,
        DoubleLogin = 0x3,
        WrongVerificationCode = 0x4,
        ServerVersionDoesNotMatch = 0x5,
        NameAlreadyExists = 0x6,
        CannotCreateCharacter = 0x7,
        CharacterNameTooShort = 0x8,
        InsufficientPriveleges = 0x9,
        CannotDeleteCharacter1 = 0xA,
        CreateCharFail = 0xB,
        CharacterNameTooLong = 0xC,
        CannotDeleteCharacter2 = 0xD,
        TeamDoesNotExist = 0xE,
        CharacterDoesNotExist = 0xF,
        CannotStartGame = 0x10,
        NewJobAdded = 0x11,
        /// <summary>
        /// 0x12 is skipped: NewJobAdded is 0x11 and this member is 0x13, so casting 0x12 gives a
        /// value with no name.
        /// </summary>
        AccountAlreadyExists = 0x13,
        InsufficientCharacterPoints = 0x14,
        AccountBlocked1 = 0x15,
        AccountBlocked2 = 0x16,
        UnknownCommand = 0x17,
        PlayerNotFound = 0x18,
        WeightTooMuch = 0x19,
        OtherWeightTooMuch = 0x1A,
        InvalidCommand = 0x1B,
        NotEnoughMoney = 0x1C,
        AbilityRequirements = 0x1D,
        PlayerRevived = 0x1E,
        EmailSent = 0x1F,
        EmailChanged = 0x20,
        PasswordChanged = 0x21,
        PasswordEmailSent = 0x22,
        AccountNotFound = 0x23,
        PasswordChangedFailed = 0x24,
        UpgradeSuccessful = 0x25,
        UpgradeFailed = 0x26,
        BetaMode = 0x27,
        QuestAlreadyAssigned = 0x28,
        PlayerAlreadyInParty = 0x29,
        PlayerNotOnline = 0x2A,
        PartyCaptainRejected = 0x2B,
        InvFull = 0x2C,
        CannotWarp = 0x2D,
        CannotTrade = 0x2E,
        CannotRefund = 0x2F,
        PurchaseConsumed = 0x30,
        BankFull = 0x31,
        BlackAura = 0x32,
        BlackCannotAttack = 0x33,
        Reinstall = 0x34,
        RuneEmbeddedSuccess = 0x35,
        RuneUnequipSuccess = 0x36,
        RuneEngraveSuccess = 0x37,
        TradeChatDuration = 0x38,
        InvalidEquip = 0x39,
        CannotLeaveParty = 0x3A,
        GMWarp = 0x3B,
        SpellFailOutOfCombat = 0x3C,
        SpellFailFullHp = 0x3D,
        SpellFailFullMp = 0x3E,
    }

}
