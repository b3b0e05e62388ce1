using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Classe para checar versões no servidor do jogo
/// </summary>
public class ControllerChecker : MonoBehaviour
{
    [SerializeField] GameObject buttons;
    [SerializeField] Button exit;
    [SerializeField] Button update;
    [SerializeField] Text text;
    private Strings strings;
    private void Awake() {
        // Subscribed in Awake so a check result raised before Start is still received.
        VersionChecker.OnVersionChecked += OnVersionChecked;
    }

    private void Start() {
        strings = Strings.CreateFromJSON();
        exit.GetComponentInChildren<Text>().text = strings.exit;
        update.GetComponentInChildren<Text>().text = strings.update;
    }

    /// <summary>
    /// Método observador que verifica se o jogo está na versão mais recente ou se é necessário atualizar
    /// </summary>
    /// <param name="status"></param>
    private void OnVersionChecked(string status)
    {
        // Only "updated" and "outdated" are recognised. Any other status is shown as a connection
        // failure.
        if(status == "updated") SceneManager.LoadScene("Menu");
        else if(status == "outdated") 
        {
            text.text = strings.the_application_is_outdated;
            // The exit and update buttons are shown only when outdated.
            buttons.SetActive(true);
        }
        else text.text = strings.connection_failure;
    }

    /// <summary>
    /// Método para fechar o aplicativo
    /// </summary>
    public void ExitApplication()
    {
        Application.Quit();
    }

    /// <summary>
    /// Método para direcionar a página do jogo
    /// </summary>
    public void GoToApplicationWebsite()
    {
        Application.OpenURL("https://app-site.example/virtual_school");
    }
}
