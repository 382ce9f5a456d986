/*
 * Shows a question window where the answer is typed on the device's numeric touch keyboard.
 * OnAwake parses question=answer lines into a random generator and hides the window. ShowWindow
 * picks a question, clears the typed answer, positions the content and fades the window in. While
 * the window is active, OnGUI copies the keyboard text into m_answer, keeping it numeric and
 * short, and a blinking caret follows the displayed answer. A matching answer hides the window and
 * Notify passes true to the stored callback once; Cancel passes false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SingletonResourcePrefab("Parental Control")]
public class ParentalControlUi : Singleton<ParentalControlUi>
{
    public GameObject WindowRoot;

    public exSpriteFont TextQuestion;
    public exSpriteFont TextAnswer;

    public GameObject FailText;
    public TextAsset QuestionsText;

    public exSprite SpriteBack;
    public GameObject WindowContent;

    public int MaxCharacters = 5;

    public float AppearTime = 0.5f;

    public enum OffsetPivot { Top, Center }
    [Serializable]
    public class OffsetSettings
    {
        public OffsetPivot Pivot = OffsetPivot.Center;
        public float Value = 10f;
    }
    public OffsetSettings Offset = new OffsetSettings();

    private string m_answer = string.Empty;
    private string m_carret = "|";
    private Action<bool> m_callback;

    protected override void OnAwake()
    {
        this.TextAnswer.text = m_carret;
        this.FailText.SetActive(false);

        // Each non-blank line must hold exactly one '='; question and answer are trimmed, and
        // malformed lines are logged and skipped.
        string[] entryLines = this.QuestionsText.text.Split('\n');
        List<QuestionEntry> entries = new List<QuestionEntry>();
        foreach (var entryLine in entryLines)
        {
            var pureLine = entryLine.Trim();
            if (string.IsNullOrEmpty(pureLine))
                continue;

            var parts = pureLine.Split('='); 
            if (parts.Length == 2)
            {
                var entry = new QuestionEntry
                {
                    Question = parts[0].Trim(),
                    Answer = parts[1].Trim()
                };

                entries.Add(entry);
            }
            else
            {
                Debug.LogWarning(Logs.Fmt("Incorrect question entry [{0}]", entryLine));
            }
        }

        this.m_questionGenerator = Randomizer.CreateRandomGenerator(entries);

        this.WindowRoot.SetActive(false);
    }

    private void OnEnable()
    {
        // The caret blinks for as long as the component is enabled. Disabling the component stops
        // the blink and any running appear fade.
        this.StartCoroutine(this.CarretBlink_Routine());
    }

    private void OnDisable()
    {
        this.StopAllCoroutines();
    }

    private void RefreshAnswerText()
    {
        this.TextAnswer.text = Logs.Fmt("{0}{1}", this.m_answer, this.m_carret);
    }

    private System.Collections.IEnumerator CarretBlink_Routine()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            // Toggles between '|' and empty every half second and redraws the answer with the
            // current caret.
            this.m_carret = string.IsNullOrEmpty(this.m_carret) ? "|" : string.Empty;

            this.RefreshAnswerText();
        }
    }

    private void OnGUI()
    {
        if (!this.WindowRoot.activeSelf)
            return;

        var oldAnswer = this.m_answer;

        // The keyboard exists only after DisplayKeyboard and is cleared by Notify; without it, the
        // answer is left as it is.
        if (this.m_keyboard != null)
        {
            var oldText = this.m_answer;
            this.m_answer = this.m_keyboard.text;
            if (!string.IsNullOrEmpty(this.m_answer))
            {
                int n;
                var isNumeric = int.TryParse(this.m_answer, out n);

                // Text that isn't a whole number is rejected by restoring the previous answer in
                // both the keyboard and the field. An empty field skips all checks.
                if (!isNumeric)
                {
                    this.m_keyboard.text = oldText;
                    this.m_answer = oldText;
                }

                if (this.m_answer.Length > this.MaxCharacters)
                {
                    // For example, with MaxCharacters 5, a typed 123456 becomes 12345, and the
                    // keyboard text is set back to match.
                    this.m_answer = this.m_answer.Substring(0, this.MaxCharacters);
                    this.m_keyboard.text = this.m_answer;
                }
            }
        }

        // Redraws only on change; the blink routine handles caret updates.
        if (oldAnswer != this.m_answer)
            this.RefreshAnswerText();
    }

    private void Notify(bool res)
    {
        this.m_answer = string.Empty;
        this.m_keyboard = null;

        if (this.m_callback != null)
        {
            var temp = this.m_callback;
            this.m_callback = null; // prevent double call
            temp(res);
        }
    }

    private void Cancel()
    {
        this.WindowRoot.SetActive(false);
        this.Notify(false);
    }

    private void TryAnswer()
    {
        // The answers are compared as strings, so 05 does not match 5. A wrong answer leaves the
        // window open with the fail text shown.
        if (this.m_answer != this.m_currentQuestion.Answer)
        {
            this.FailText.SetActive(true);
        }
        else
        {
            this.WindowRoot.SetActive(false);
            this.Notify(true);
        }
    }

    private class QuestionEntry
    {
        public string Question;
        public string Answer;
    }
    private QuestionEntry m_currentQuestion;
    private Func<QuestionEntry> m_questionGenerator;

	private System.Collections.IEnumerator AppearWindow_Routine()
	{
        yield return new WaitForEndOfFrame();
        this.WindowRoot.SetActive(true);

		float alphaRender = 0.5f;
		float alphaSprite = 1.0f;
		float appearTime = this.AppearTime;
		float t = appearTime;

        var sprites = new List<exSprite>(this.gameObject.GetComponentsInChildren<exSprite>());
		var texts = new List<exSpriteFont>(this.gameObject.GetComponentsInChildren<exSpriteFont>());
		var renderers = new List<MeshRenderer>(this.gameObject.GetComponentsInChildren<MeshRenderer>());
		// Mesh renderers owned by sprites or sprite fonts are excluded, so they fade only through
		// their own colours.
		renderers.RemoveAll((r)=>r.gameObject.GetComponent<exSprite>() != null || r.gameObject.GetComponent<exSpriteFont>() != null);

		Func<Color,float,Color> setAlpha = (c, b)=>new Color(c.r, c.g, c.b, b);

        float value;
        do
        {
            t -= Time.deltaTime;
            if (t < 0.0f)
                t = 0.0f;

            // value goes from 0 to 1 over AppearTime. Sprites and the top, bottom and outline
            // colours of the fonts reach full alpha; the other renderers reach 0.5.
            value = 1.0f - t / appearTime;

			sprites.ForEach((s)=>s.color = setAlpha(s.color, value * alphaSprite));
			texts.ForEach((txt)=>{
				txt.topColor = setAlpha(txt.topColor, value * alphaSprite);
				txt.botColor= setAlpha(txt.botColor, value * alphaSprite);
				txt.outlineColor= setAlpha(txt.outlineColor, value * alphaSprite);
			});
			renderers.ForEach((r)=>r.material.SetColor("_Color", setAlpha(r.material.color, value*alphaRender)));

            yield return null;
        }
        while (t > 0.0f);
	}

    private UnityEngine.TouchScreenKeyboard m_keyboard;

    private void DisplayKeyboard()
    {
        this.m_keyboard = TouchScreenKeyboard.Open(this.m_answer, TouchScreenKeyboardType.NumberPad);
    }

    private void AdjustContentPosition()
    {
        switch (this.Offset.Pivot)
        {
            case OffsetPivot.Top:
                {
                    Camera camera = Camera.main;
                    float cameraHeight = camera.orthographicSize * 2f;
                    float backHeight = SpriteBack.height;
                    // With the Top pivot, offset is half the height left over around the
                    // background, lowered by Offset.Value. For example, orthographicSize 5 gives
                    // height 10; with a background 6 high the offset is 2, and Value 10 puts the
                    // content at y = -8.
                    float offset = (cameraHeight - backHeight) / 2f;

                    this.WindowContent.transform.localPosition = new Vector3(0f, offset - this.Offset.Value, 0f);
                }
                break;
            case OffsetPivot.Center:
                {
                    // The Center pivot places the content Offset.Value above the parent's origin.
                    this.WindowContent.transform.localPosition = new Vector3(0f, this.Offset.Value, 0f);
                }
                break;
            default:
                break;
        }
    }

    public void ShowWindow(Action<bool> callback)
    {
        this.m_callback = callback;
        this.m_currentQuestion = this.m_questionGenerator();
        // Shows the question followed by ' = '; the typed answer appears in the separate
        // TextAnswer label.
        this.TextQuestion.text = Logs.Fmt("{0} = ", this.m_currentQuestion.Question);

        this.m_answer = string.Empty;
        this.RefreshAnswerText();

        this.FailText.SetActive(false);

        this.AdjustContentPosition();

        this.StartCoroutine(this.AppearWindow_Routine());
    }
}
