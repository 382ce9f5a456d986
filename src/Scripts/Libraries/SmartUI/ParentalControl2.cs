/*
 * Shows a question picked at random from a text asset; the player answers by pressing one of
 * several buttons, and the index of the pressed button is the answer. OnAwake parses the
 * questions, attaches the panel under the scene's UIRoot, hides it and wires up the buttons.
 * ShowControl stores a callback, picks a question and fades the panel in. A wrong press briefly
 * swaps the question for the wrong-answer label and then shows a new question. A right press or
 * the close button fades the panel out, raises ParentalControlUiShowed(false) and passes true or
 * false to the stored callback once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SingletonResourcePrefab("Parental Control 2")]
public class ParentalControl2 : Singleton<ParentalControl2>
{
    public GameObject ButtonClose;

    public TextAsset QuestionTexts;

    public UILabel LabelQuestion;
    public UILabel LabelWrong;

    public List<GameObject> AnswerButtons;

    public FadeUiHelper FadeHelper;

    private Action<bool> m_callback;

    private class QuestionEntry
    {
        public string Question;
        public string Answer;
    }
    private QuestionEntry m_currentQuestion;
    private Func<QuestionEntry> m_questionGenerator;

    private string m_answer = string.Empty;

    protected override void OnAwake()
    {
        this.InitializeQuestions();

        UIRoot root = FindObjectOfType<UIRoot>();
        if (root != null)
        {
            // Reparents the panel under the UIRoot with an identity local transform, so it takes
            // its position and scale from that root.
            this.transform.parent = root.transform;
            this.transform.localPosition = Vector3.zero;
            this.transform.localRotation = Quaternion.identity;
            this.transform.localScale = Vector3.one;
        }
        else
        {
            Debug.LogError("Object with UIRoot-component not found within current scene");
        }

        // hide panel
        var panel = this.gameObject.GetComponent<UIPanel>();
        // The panel starts invisible. From here on, FadeHelper's fade values drive its alpha, and
        // IsOpened checks that same alpha.
        panel.alpha = 0f;

        this.FadeHelper.OnFade += (a) =>
        {
            panel.alpha = a;
        };

        this.LabelWrong.gameObject.SetActive(true);
        this.LabelWrong.alpha = 0f;
        this.LabelQuestion.gameObject.SetActive(true);
        this.LabelQuestion.alpha = 1f;
        this.LabelQuestion.text = string.Empty;

        for (int i = 0; i < AnswerButtons.Count; i++)
        {
            var button = this.AnswerButtons[i];
            // Copies the loop index, so each click handler keeps its own button index rather than
            // the final value of i.
            var answer = i;
            UIEventListener.Get(button).onClick += (go) =>
            {
                this.TryAnswer(answer);
            };
        }

        UIEventListener.Get(this.ButtonClose).onClick += (go) =>
        {
            this.CloseWithResult(false);
        };

        this.NextQuestion();
    }

    /// <summary>
    /// True whenever the panel has any alpha, including midway through a fade-in or fade-out.
    /// </summary>
    public bool IsOpened { get { return this.gameObject.GetComponent<UIPanel>().alpha > 0f; } }

    private void InitializeQuestions()
    {
        string[] entryLines = this.QuestionTexts.text.Split('\n');
        List<QuestionEntry> entries = new List<QuestionEntry>();
        foreach (var entryLine in entryLines)
        {
            var pureLine = entryLine.Trim();
            if (string.IsNullOrEmpty(pureLine))
                continue;

            // A line needs exactly one '=' separating question and answer. Other lines are logged
            // and skipped, and blank lines are ignored without a warning.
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
    }

    public void ShowControl(Action<bool> callback)
    {
        this.EnableButtons(true);

        this.m_callback = callback;
        this.NextQuestion();

        this.FadeHelper.FadeIn(0.5f);

        GEvents.ActionEvent<ParentalControlUiShowed>.Call(new ParentalControlUiShowed(true));
    }

    private Coroutine ShowWidget(UIWidget widget, bool show)
    {
        // Returns null when the widget is already at the target alpha; yielding that null just
        // waits one frame.
        if ((show && widget.alpha == 1.0f) || (!show && widget.alpha == 0.0f))
            return null;

        float start = widget.alpha;
        float end = show ? 1f : 0f;

        return this.StartCoroutine(MotionHelper.ChangeLinear(start, end, 0.2f, MotionHelper.GetRealtimeDelta(), (a) =>
        {
            widget.alpha = a;
        }));
    }

    private void NextQuestion()
    {
        this.m_currentQuestion = this.m_questionGenerator();
        this.LabelQuestion.text = Logs.Fmt("{0} ?", this.m_currentQuestion.Question);
    }

    private void EnableButtons(bool enable)
    {
        this.AnswerButtons.ForEach((b) => b.GetComponent<UIButton>().isEnabled = enable);
    }

    private System.Collections.IEnumerator ShowWrong_Routine()
    {
        this.EnableButtons(false);

        this.ShowWidget(this.LabelQuestion, false);

        // The question fades out while the wrong-answer label fades in, both over 0.2 seconds;
        // only the label's fade is awaited.
        yield return this.ShowWidget(this.LabelWrong, true);

        yield return new WaitForSeconds(1f);

        this.NextQuestion();

        this.ShowWidget(this.LabelQuestion, true);

        yield return this.ShowWidget(this.LabelWrong, false);

        this.EnableButtons(true);
    }

    private void TryAnswer(int answer)
    {
        // The answer text must parse as an integer, and it is compared with the pressed button's
        // index. For example, answer 3 matches the fourth button in AnswerButtons.
        int parsedAnswer = int.Parse(this.m_currentQuestion.Answer);

        if (parsedAnswer == answer)
        {
            this.CloseWithResult(true);
        }
        else
        {
            this.StartCoroutine(this.ShowWrong_Routine());
        }
    }

    private System.Collections.IEnumerator CloseWithResult_Routine(bool result)
    {
        this.EnableButtons(false);

        yield return this.FadeHelper.FadeOut(0.5f);

        GEvents.ActionEvent<ParentalControlUiShowed>.Call(new ParentalControlUiShowed(false));

        if (this.m_callback != null)
        {
            // Clearing the field before invoking the callback lets that callback call ShowControl
            // and keep its new callback.
            var temp = this.m_callback;
            this.m_callback = null; // prevent double call
            temp(result);
        }
    }

    private void CloseWithResult(bool result)
    {
        // Stops any wrong-answer routine midway and restores the label alphas it may have left
        // partly faded.
        StopAllCoroutines();
        this.LabelWrong.alpha = 0f;
        this.LabelQuestion.alpha = 1f;
        this.StartCoroutine(CloseWithResult_Routine(result));
    }
}
