/*
 * Shows short text messages that animate in, stay for messageShowTime seconds, animate out and
 * return to a pool. OutputMessage takes the most recently returned pooled message, or instantiates
 * the prefab when the pool is empty. It moves the message to activeMessages and starts
 * ShowMessage, which later moves it back to inactiveMessages. Each message runs its own coroutine,
 * so several can be on screen at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class UIConsole : MonoBehaviour
{
    [Space]
    [SerializeField] private string textTagName = "";
    /// <summary>
    /// Name of the animator bool that plays the show animation when true and the hide animation
    /// when false.
    /// </summary>
    [SerializeField] private string animatorShowBoolName = "";

    [Space]
    [SerializeField] private float messageShowTime = 5.0f;
    
    [SerializeField] private List<MessageInfo> inactiveMessages = new List<MessageInfo>();
    [SerializeField] private List<MessageInfo> activeMessages = new List<MessageInfo>();

    [SerializeField] private RectTransform messageParent = null;
    
    [Space]
    [SerializeField] private GameObject messagePrefab = null;

    /// <summary>
    /// Seconds given to the hide animation before the message object is deactivated.
    /// </summary>
    [SerializeField] private float animatorDisappearDuration;

    /// <summary>
    /// Bundles a message instance with its text, its animator and the coroutine currently showing
    /// it.
    /// </summary>
    private class MessageInfo
    {
        public GameObject messageObject = null;
        public TextMeshProUGUI messageText = null;
        public Animator animator = null;
        public Coroutine showMessageCoroutine = null;

        public MessageInfo(GameObject instantiatedObject, string tagName)
        {
            messageObject = instantiatedObject;

            // When several child texts carry the tag, the last one found is used. When none does,
            // messageText stays null.
            foreach (TextMeshProUGUI text in instantiatedObject.GetComponentsInChildren<TextMeshProUGUI>())
            {
                if (text.CompareTag(tagName))
                {
                    messageText = text;
                }
            }
            animator = instantiatedObject.GetComponent<Animator>();
        }
    }
    
    public void OutputMessage(string messageContent)
    {
        MessageInfo selectedMessage = null;
        // Reuses the last pooled entry first, so the most recently hidden message is reused next.
        if (inactiveMessages.Count > 0)
        {
            selectedMessage = inactiveMessages[inactiveMessages.Count - 1];
        }
        else if (messagePrefab != null && messageParent != null)
        {
            selectedMessage = new MessageInfo(Instantiate(messagePrefab, Vector3.zero, Quaternion.identity), textTagName);
        }
        else
        {
            Debug.Log("Script is missing editor references.");
            return;
        }

        if (selectedMessage != null)
        {
            // Remove has no effect for a newly created message, which is in neither list yet.
            inactiveMessages.Remove(selectedMessage);
            activeMessages.Add(selectedMessage);

            // A pooled message only returns to the inactive list after its coroutine has been
            // cleared, so the else branch is reached only if the lists are out of step.
            if (selectedMessage.showMessageCoroutine == null)
            {
                // Detaching first makes the re-attach append it as the last child of
                // messageParent, even if it was already a child there.
                selectedMessage.messageObject.transform.SetParent(null);
                selectedMessage.messageObject.transform.SetParent(messageParent);
                // SetParent keeps the world scale by default, so the local scale is reset to keep
                // the prefab's own size.
                selectedMessage.messageObject.transform.localScale = Vector3.one;
                selectedMessage.messageText.text = messageContent;
                selectedMessage.messageObject.SetActive(true);
                selectedMessage.showMessageCoroutine = StartCoroutine(ShowMessage(selectedMessage));
            }
            else
            {
                Debug.Log("Invalid message selected to be shown.");
            }
        }
        else
        {
            Debug.Log("Selected message is null.");
        }
    }

    /// <summary>
    /// Timeline: the show bool is set, the message stays for messageShowTime seconds, the bool is
    /// cleared, and after animatorDisappearDuration seconds the message is pooled again.
    /// </summary>
    private IEnumerator ShowMessage(MessageInfo message)
    {
        message.animator.SetBool(animatorShowBoolName, true);
        yield return new WaitForSeconds(messageShowTime);

        message.animator.SetBool(animatorShowBoolName, false);
        yield return new WaitForSeconds(animatorDisappearDuration);

        message.messageObject.SetActive(false);
        activeMessages.Remove(message);
        inactiveMessages.Add(message);
        // Clearing the handle marks the entry as free for the check in OutputMessage.
        message.showMessageCoroutine = null;
    }
}
