/*
 * Shows info, error and confirm messages one at a time from a queue. Show appends and displays
 * only when the queue was empty; OK or Cancel runs the message's callback, removes it and then
 * shows the next message or hides the dialog.
 */
using UnityEngine;
using System.Collections.Generic;

public class MessageDialog : MonoBehaviour
{
    public UISprite messageSymbol;
    public UILabel labelTitle;
    public UILabel labelText;
    public GameObject buttonCancel;

    public enum Type { Info, Error, Confirm };

    class Message
    {
        public Type type;
        public string title;
        public string text;
        public ConfirmResult confirmResult;
        public object userData;
    }

    /// <summary>
    /// ok is true from the OK button and false from Cancel; userData is the object that was passed
    /// to Show.
    /// </summary>
    public delegate void ConfirmResult(bool ok, object userData);

    private List<Message> messageQueue = new List<Message>();

    public bool IsDisplayed()
    {
        return gameObject.activeSelf;
    }

    public void Show(Type type, string title, string text)
    {
        Message m = new Message();
        m.type = type;
        m.title = title;
        m.text = text;
        Show(m);
    }

    public void Show(string title, string text, ConfirmResult confirmResult, object userData)
    {
        Message m = new Message();
        m.type = Type.Confirm;
        m.title = title;
        m.text = text;
        m.confirmResult = confirmResult;
        m.userData = userData;
        Show(m);
    }

    private void Show(Message m)
    {
        messageQueue.Add(m);
        // A longer queue means a message is already on screen, so the new one waits its turn.
        if (messageQueue.Count == 1) {
            ShowInternal();
        } else if (!gameObject.activeSelf) {
            Debug.LogError("Something is wrong - message is not showing, message count: " + messageQueue.Count);
        }
    }

    private void ShowInternal()
    {
        if (messageQueue.Count < 1) {
            Debug.LogError("There are no messages to show");
            return;
        }
        
        Message m = messageQueue[0];
        // Info uses MessageSuccess, and other types append their name, e.g. Error gives
        // MessageError.
        messageSymbol.spriteName = (m.type == Type.Info) ? "MessageSuccess" : "Message" + m.type.ToString();
        labelTitle.text = m.title;
        labelText.text = m.text;
        buttonCancel.SetActive(m.type == Type.Confirm);
        gameObject.SetActive(true);
        buttonCancel.GetComponent<UISprite>().color = Color.white;
        // The cancel button's color and enabled state are reset for each message to match its
        // visibility.
        buttonCancel.GetComponent<UIButton>().isEnabled = buttonCancel.activeSelf;
    }

    public void OnClickOk()
    {
        FinishMessage(true);
    }
    
    public void OnClickCancel()
    {
        FinishMessage(false);
    }
    
    private void FinishMessage(bool ok)
    {
        // The callback runs while its message is still first, so a Show made from inside it is
        // queued behind and displayed after the removal.
        Message m = messageQueue[0];
        if (m.confirmResult != null) {
            m.confirmResult(ok, m.userData);
        }
        messageQueue.RemoveAt(0);
        if (messageQueue.Count > 0) {
            ShowInternal();
        } else {
            gameObject.SetActive(false);
        }
    }
}
