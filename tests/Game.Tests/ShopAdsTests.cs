using System;
using System.Collections.Generic;
using System.Linq;
using Tornevio.Purchase;
using Tornevio.Purchase.Edittime;
using UnityEngine;
using Xunit;

public class ShopAdsTests : ShopTest
{
    const string Questions = "2 + 3 = 5\n4 + 4 = 8\nbroken line\n1 + 6 = 7\n";

    static int AnswerOf(string question)
    {
        var parts = question.TrimEnd('?', ' ', '=').Split('+');
        return int.Parse(parts[0]) + int.Parse(parts[1]);
    }

    static ParentalControl2 MakeParentalControl2()
    {
        Scene<UIRoot>("UI Root");
        return Scene<ParentalControl2>("Parental Control 2", pc =>
        {
            pc.gameObject.AddComponent<UIPanel>();
            pc.QuestionTexts = new TextAsset(Questions);
            pc.FadeHelper = Widget("Fade", pc.transform, 0, 3, typeof(UISprite), typeof(FadeUiHelper)).GetComponent<FadeUiHelper>();
            pc.LabelQuestion = Widget("Question", pc.transform, 0, 2, typeof(UILabel)).GetComponent<UILabel>();
            pc.LabelWrong = Widget("Wrong", pc.transform, 0, 1, typeof(UILabel)).GetComponent<UILabel>();
            pc.ButtonClose = Widget("Close", pc.transform, 4, 3, typeof(BoxCollider), typeof(UIButton));
            pc.AnswerButtons = Enumerable.Range(0, 10).Select(i => Widget("Answer " + i, pc.transform, i - 5, -2, typeof(BoxCollider), typeof(UIButton))).ToList();
        });
    }

    [Fact]
    public void ParentalGateAnswersTrueOnlyForTheRightAnswerAndTogglesTheShopInputBlocker()
    {
        MakeCameras();
        var gate = MakeParentalControl2();
        var showed = new List<bool>();
        var sub = GEvents.I.Subscribe<ParentalControlUiShowed>(e => showed.Add(e.Showed));
        try
        {
            var results = new List<bool>();
            gate.ShowControl(results.Add);
            Engine.Run(0.6f);
            Assert.True(gate.IsOpened);
            int right = AnswerOf(gate.LabelQuestion.text);
            Click(gate.AnswerButtons[(right + 1) % 10]);
            Engine.Run(0.3f);
            Assert.Equal(1f, gate.LabelWrong.alpha);
            Assert.False(gate.AnswerButtons[right].GetComponent<UIButton>().isEnabled);
            Engine.Run(1.5f);
            Assert.Empty(results);

            Click(gate.AnswerButtons[AnswerOf(gate.LabelQuestion.text)]);
            Engine.Run(0.6f);
            Assert.Equal(new[] { true }, results);
            Assert.False(gate.IsOpened);

            gate.ShowControl(results.Add);
            Engine.Run(0.6f);
            Click(gate.ButtonClose);
            Engine.Run(0.6f);
            Assert.Equal(new[] { true, false }, results);
            Assert.Equal(new[] { true, false, true, false }, showed);
        }
        finally
        {
            sub.Unsubscribe();
        }
    }
}
