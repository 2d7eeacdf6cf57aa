using System;

namespace Tallafen.Farm
{
    /// <summary>
    /// NinaTalk.ReadInfo.cs
    /// ニーナの台詞JSONの読み込み
    /// </summary>
    public partial class NinaTalk
    {
        /// <summary>
        /// "infos" の1件を台詞テーブルに追加する
        /// Each entry has "face" (a NinaWord.FaceType name or number, NORMAL when missing),
        /// "word" and "weight". ANGRY lines go to the angry table that Call uses after a touch
        /// streak; all others go to the normal table.
        /// </summary>
        void ReadInfo(int index, JSONInStream stream)
        {
            string faceText;
            string word;
            int weight;
            stream.Content("face", out faceText).Content("word", out word).Content("weight", out weight);

            NinaWord.FaceType face = NinaWord.FaceType.NORMAL;
            if (!string.IsNullOrEmpty(faceText))
            {
                face = (NinaWord.FaceType)Enum.Parse(typeof(NinaWord.FaceType), faceText, true);
            }

            NinaBrain brain = new NinaBrain(new NinaWord(face, word), weight);
            if (face == NinaWord.FaceType.ANGRY)
            {
                m_NinaBrainOko.Add(brain);
            }
            else
            {
                m_NinaBrain.Add(brain);
            }
        }
    }
}
