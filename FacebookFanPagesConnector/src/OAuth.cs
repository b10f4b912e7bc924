/// <summary>
/// Holds one internal string constant, readable only within this assembly.
/// </summary>
class OAuth
{
    internal const string CLIENT_ID_ENC = "YOUR_ENCRYPTED_CLIENT_ID";
}
