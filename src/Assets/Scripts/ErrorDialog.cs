using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Classe para mostrar mensagens de erro ao jogador
/// </summary>
public class ErrorDialog : MonoBehaviour
{
    [SerializeField] Text text;
    readonly float secondsToHide = 3f;

    /// <summary>
    /// Método para definir a mensagem de erro
    /// </summary>
    /// <param name="message">A mensagem</param>
    public void Message(string message)
    {
        text.text = message;
    }

    /// <summary>
    /// Método para mostrar a janela de erro
    /// </summary>
    /// <param name="hideAfterSeconds">Se verdadeiro, a janela se esconde após alguns segundos</param>
    public void Show(bool hideAfterSeconds)
    {
        gameObject.SetActive(true);
        if(hideAfterSeconds) StartCoroutine(HideAfterSeconds());
    }

    /// <summary>
    /// Método para esconder a janela de erro
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private IEnumerator HideAfterSeconds()
    {
        yield return new WaitForSeconds(secondsToHide);
        Hide();
    }
}
