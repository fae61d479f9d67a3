using UnityEngine;

public static partial class Scenes
{
    private static void BuildGame()
    {
        MainCamera(6f);
        Audio();
    }
}
