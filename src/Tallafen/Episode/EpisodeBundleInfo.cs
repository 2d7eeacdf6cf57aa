/*
 * Gathers the unique asset ids an episode needs into six lists and turns four of them into asset
 * keys. Each add method ignores duplicates, and the bgm, background and character adders also drop
 * the "continue" and "none" markers, so callers can feed in every id from every scene without
 * filtering. toAstKvs parses the numbers after fixed prefixes, and sound-effect and voice ids are
 * not converted.
 */
using System;
using System.Collections.Generic;

namespace Tallafen.Episode {
    public class EpisodeBundleInfo {
        private List<String> m_bgmIds;
        private List<String> m_bgIds;
        private List<String> m_seIds;
        private List<String> m_charaIds;
        private List<String> m_voiceIds;
        private List<String> m_voiceBundleIds;

        /// <summary>
        /// Lists are created through the setters so the add methods start with empty lists rather
        /// than null. The setters can later replace them.
        /// </summary>
        public EpisodeBundleInfo() {
            this.bgmIds = new List<String>();
            this.bgIds = new List<String>();
            this.seIds = new List<String>();
            this.charaIds = new List<String>();
            this.voiceIds = new List<String>();
            this.voiceBundleIds = new List<String>();
        }

        public List<String> bgmIds {
            get {
                return this.m_bgmIds;
            }
            set {
                this.m_bgmIds = value;
            }
        }
        public List<String> bgIds {
            get {
                return this.m_bgIds;
            }
            set {
                this.m_bgIds = value;
            }
        }
        public List<String> charaIds {
            get {
                return this.m_charaIds;
            }
            set {
                this.m_charaIds = value;
            }
        }
        public List<String> voiceIds {
            get {
                return this.m_voiceIds;
            }
            set {
                this.m_voiceIds = value;
            }
        }
        public List<String> voiceBundleIds {
            get {
                return this.m_voiceBundleIds;
            }
            set {
                this.m_voiceBundleIds = value;
            }
        }
        public List<String> seIds {
            get {
                return this.m_seIds;
            }
            set {
                this.m_seIds = value;
            }
        }

        public void addBgmId(String bgmId) {
            // Blank or whitespace-only ids (checked with Trim), the continue and none markers, and
            // ids already listed are all skipped.
            if (bgmId != null && bgmId.Trim().Length > 0
                && bgmId != EpisodeSceneBody.BGM_ID_CONTINUE
                && bgmId != EpisodeSceneBody.BGM_ID_NONE
                && !this.bgmIds.Contains(bgmId)) {
                this.bgmIds.Add(bgmId);
            }
        }
        public void addBgId(String bgId) {
            if (bgId != null && bgId.Trim().Length > 0
                && bgId != EpisodeSceneBody.BG_ID_CONTINUE
                && bgId != EpisodeSceneBody.BG_ID_NONE
                && !this.bgIds.Contains(bgId)) {
                this.bgIds.Add(bgId);
            }
        }
        public void addVoiceId(String voiceId) {
            if (voiceId != null && voiceId.Trim().Length > 0 && !this.voiceIds.Contains(voiceId)) {
                this.voiceIds.Add(voiceId);
            }
        }
        public void addVoiceBundleId(String voiceBundleId) {
            // Only duplicates are filtered here; unlike addVoiceId there is no null or blank
            // check.
            if (!this.voiceBundleIds.Contains(voiceBundleId)) {
                this.voiceBundleIds.Add(voiceBundleId);
            }
        }
        public void addCharaId(String charaId) {
            // Only the two markers and duplicates are filtered; null or blank ids are not checked.
            if (charaId != EpisodeSceneStoryCharacter.CHARA_ID_CONTINUE
                && charaId != EpisodeSceneStoryCharacter.CHARA_ID_NONE
                && !this.charaIds.Contains(charaId)) {
                this.charaIds.Add(charaId);
            }
        }
        public void addSeId(String seId) {
            if (seId != null && seId.Trim().Length > 0 && !this.seIds.Contains(seId)) {
                this.seIds.Add(seId);
            }
        }

        /// <summary>
        /// Keys come out in the order bgm, background, character, voice bundle. The digits are
        /// parsed after one leading character, except for backgrounds, which skip two; for example,
        /// "bg0002" gives 2. Int32.Parse throws if the rest is not a number.
        /// </summary>
        public List<AstKv> toAstKvs() {
            var astKvs = new List<AstKv>();

            foreach (String bgmId in this.bgmIds) {
                astKvs.Add(AstHelper.Create(Ast.Bgm, Int32.Parse(bgmId.Substring(1))));
            }

            foreach (String bgId in this.bgIds) {
                astKvs.Add(AstHelper.Create(Ast.EpisodeBackground, Int32.Parse(bgId.Substring(2))));
            }

            foreach (String charaId in this.charaIds) {
                astKvs.Add(AstHelper.Create(Ast.EpisodeCharacter, Int32.Parse(charaId.Substring(1))));
            }

            foreach (String voiceBundleId in this.voiceBundleIds) {
                astKvs.Add(AstHelper.Create(Ast.EpisodeVoice, Int32.Parse(voiceBundleId.Substring(1))));
            }

            return astKvs;
        }
    }
}
