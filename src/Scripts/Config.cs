/*
 * Asset holding raw byte blobs for chat, friends, mini and Valentine content.
 */
using UnityEngine;

[CreateAssetMenu]
public class Config : ScriptableObject
{
    public byte[] ChatContentData;
    public byte[] FriendsContentData;
    public byte[] MiniContentData;
    public byte[] ValentineData;
}
