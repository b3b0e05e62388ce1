/*
 * Fills the main menu's labels and button captions from the Strings object whenever Game raises
 * OnStringsUpdate. It subscribes in Awake so it is registered before Game loads the strings in its
 * Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    [SerializeField] Text textCreateRoom;
    [SerializeField] Text textJoinRoom;
    [SerializeField] Text textSteamError;
    [SerializeField] Button buttonCreateRoom;
    [SerializeField] Button buttonJoinRoom;

    void Awake() {
        Game.OnStringsUpdate += OnStringsUpdate;
    }

    /// <summary>
    /// Unsubscribing matters because the event is static and outlives this menu.
    /// </summary>
    void OnDestroy() {
        Game.OnStringsUpdate -= OnStringsUpdate;
    }

    private void OnStringsUpdate(Strings strings) {
        textCreateRoom.text = strings.or_create_a_room;
        textJoinRoom.text = strings.join_a_room;
        buttonCreateRoom.GetComponentInChildren<Text>().text = strings.create;
        buttonJoinRoom.GetComponentInChildren<Text>().text = strings.join;
        textSteamError.text = strings.steam_is_not_open_open_steam_and_try_again;
    }
}
