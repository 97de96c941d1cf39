/*
 * Serializable shapes for account and friends JSON, wrapped under a data field.
 */
using System;

[Serializable]
public class AccountData
{
    public Account data;
}

[Serializable]
public class Account
{
    public string username;
    public string hash_code;
}

[Serializable]
public class FriendsData
{
    public string[] data;
}
