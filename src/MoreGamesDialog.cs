/*
 * Collects required text fields and submits them to the server. Every frame it rechecks the inputs
 * and turns labels white once they have text. Send also turns empty labels red, and it starts the
 * request only when all fields are filled. On success the fields are cleared and the dialog hides.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MoreGamesDialog : MonoBehaviour {

    public ServerController serverController;
    public UIInput[] inputs;

	// Update is called once per frame
	void Update()
    {
        ValidateInputs(false);
	}

    public void Show()
    {
        this.gameObject.SetActive(true);
    }

    public void Send()
    {
        if (ValidateInputs(true))
            StartCoroutine(SendCo());
    }

    IEnumerator SendCo()
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        foreach (UIInput input in inputs)
            dict[input.transform.parent.name] = input.value;

        Result<bool> success = new Result<bool>();
        yield return StartCoroutine(serverController.RequestMoreGames(dict, success));

        if (success.val)
        {
            foreach (UIInput input in inputs)
                input.value = string.Empty;
            this.gameObject.SetActive(false);
        }
    }

    bool ValidateInputs(bool invalidateInputs)
    {
        bool success = true;
        foreach (UIInput input in inputs)
        {
            bool hasValue = input.value.Trim() != string.Empty;
            // Each input's parent must carry a UILabel. Update passes false, so empty fields turn
            // red only after Send.
            UILabel label = input.transform.parent.GetComponent<UILabel>();
            if (hasValue)
                label.color = Color.white;
            else if (invalidateInputs)
                label.color = Color.red;

            success = success && hasValue;
        }
        return success;
    }

    public void Cancel()
    {
        this.gameObject.SetActive(false);
    }
}
