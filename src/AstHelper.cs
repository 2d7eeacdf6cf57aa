/*
 * Extension methods on Ast that turn an asset key plus an id or name into an asset-bundle path and
 * an asset name, then fetch the asset through the shared AssetBundleLoader singleton. Most loaders
 * first check that the Ast value belongs to the asset family they serve. On a mismatch they return
 * null, or pass null to the callback. Bundle paths usually come from an AstKv built from the key
 * and a numeric id: synchronous loads pass its ToName, and async loads hand the AstKv itself to
 * LoadAsync. The skill, episode-board, battle, golem and gacha loaders build paths by hand from
 * fixed folder names and zero-padded ids. Sprite variants wrap the loaded Texture2D in a Sprite
 * covering the whole texture at one pixel per unit; no state is kept between calls.
 */
using UnityEngine;

public static class AstHelper
{
	/// <summary>
	/// Chooses which character voice clip LoadFromCharaAsVoice fetches, through the name pattern
	/// returned by ToStringCharaVoiceType.
	/// </summary>
	public enum CharaVoiceType
	{
		Gacha,
		Greeting,
		Retreat,
		Sally,
		Skill,
		Win
	}

	/// <summary>
	/// Generic numeric loader that returns null for any key without a case. Ids are zero-padded
	/// into asset names: Bgm with 7 gives m0000000007, NinaVoice uses four digits (7 gives v0007),
	/// and BattleFieldPosData and EpisodeBoard use ten digits after fp and eb.
	/// </summary>
	public static Object Load(this Ast key, int value)
	{
		// kv keeps the id as passed in. The CharaThumbs branch builds its own path and name, so
		// decrementing value there does not affect kv.
		var kv = new AstKv(){ key = key, value = value };
		int folder = 0, count = 0;
		
		switch (key) 
		{
		case Ast.Bgm:
			return Singleton<AssetBundleLoader>.I.Load<AudioClip>(kv.ToName(), string.Format("m{0:0000000000}", value));
		case Ast.CharaThumbs:
			// Thumbnails are packed 324 per bundle with 1-based ids. For example, 325 becomes 324,
			// which gives folder 2 and index 0, so the bundle is CharaThumbs/CharaThumbs0000000002
			// and the sprite is CharaThumbs0000000002_0.
			value--;
			folder = value / 324 + 1;
			count = value % 324;
			var path = string.Format("CharaThumbs/CharaThumbs{0:0000000000}", folder);
			var name = string.Format("CharaThumbs{0:0000000000}_{1}", folder, count);
			return Singleton<AssetBundleLoader>.I.Load<Sprite>(path, name);
		case Ast.NinaVoice:
			return Singleton<AssetBundleLoader>.I.Load<AudioClip>(kv.ToName(), string.Format("v{0:0000}", value));
			
		case Ast.FarmItemAtlas:
		    // A custom numeric format keeps the letters literally and pads the number to at least
		    // three digits, so 5 gives FarmItemAtlas_005.
		    return Singleton<AssetBundleLoader>.I.Load<exAtlas>(kv.ToName(), value.ToString("FarmItemAtlas_000"));
		case Ast.FarmGolemAtlas:
		    return Singleton<AssetBundleLoader>.I.Load<exAtlas>(kv.ToName(), value.ToString("FarmGolemAtlas_000"));
		case Ast.FarmBgAtlas:
			return Singleton<AssetBundleLoader>.I.Load<exAtlas>(kv.ToName(), value.ToString("FarmBgAtlas_000"));

		case Ast.BattleFieldPosData:
			return Singleton<AssetBundleLoader>.I.Load<TextAsset>(kv.ToName(), string.Format("fp{0:0000000000}", value));
		case Ast.EpisodeBoard:
			return Singleton<AssetBundleLoader>.I.Load<TextAsset>(kv.ToName(), string.Format("eb{0:0000000000}", value));
			
		default:
			return null;
		}
	}
	
	//
	//	キャラクターファイル
	//
    //キャラ
    private static string ToStringCharaVoiceType(CharaVoiceType type)
    {
    	// Returns a format pattern rather than a final name; LoadFromCharaAsVoice fills {0} with
    	// the image id, so Win with 12 gives v12_win. Values outside the listed cases yield null.
    	switch (type)
    	{
    	case CharaVoiceType.Gacha:
    		return "v{0}_gacha";
    	case CharaVoiceType.Greeting:
    		return "v{0}_greeting";
    	case CharaVoiceType.Retreat:
    		return "v{0}_retreat";
    	case CharaVoiceType.Sally:
    		return "v{0}_sally";
    	case CharaVoiceType.Skill:
    		return "v{0}_skill";
    	case CharaVoiceType.Win:
    		return "v{0}_win";
    	default:
    		return null;
    	}
    }

	/// <summary>
	/// Selects the asset-name prefix that the character image loaders get from
	/// ToStringCharactersType.
	/// </summary>
	public enum CharactersType
	{
		BustUP,
		Full,
		Thumbnail,
		ThumbnailBig
	}
	
	/// <summary>
	/// The prefix is joined directly to the image id with no padding, so BustUP with 30 names the
	/// asset bu30.
	/// </summary>
	public static string ToStringCharactersType(CharactersType type)
	{
		switch (type)
		{
		case CharactersType.BustUP:
			return "bu";
			
		case CharactersType.Full:
			return "f";
			
		case CharactersType.Thumbnail:
			return "t";
			
		case CharactersType.ThumbnailBig:
			return "tb";
			
		default:
			return null;
		}
	}

	//キャラの音声
	public static AudioClip LoadFromCharaAsVoice(this Ast key, int charaImageId, CharaVoiceType type)
	{
		// Only the Characters key is served. The voice is read from the same bundle as the
		// character's images, keyed by charaImageId.
		if (key != Ast.Characters)
			return null;

		var kv = new AstKv() { key = key, value = charaImageId };

		var audio = Singleton<AssetBundleLoader>.I.Load<AudioClip>(kv.ToName(), string.Format(ToStringCharaVoiceType(type), charaImageId));
		return audio;
	}
	
	//
	//エピソード画面
	//
	
	//エピソードの背景
	public static Texture2D LoadFromEpisodeBackgroundAsTexture2D(this Ast key, string bgId, string type)
	{
		if (key != Ast.EpisodeBackground)
			return null;
		
		// The first two characters of bgId are dropped and the rest is parsed as the bundle
		// number, so a value like xx15 selects bundle 15, while the whole bgId plus type names the
		// asset. int.Parse throws if the remainder is not an integer.
		var kv = new AstKv() { key = key, value = int.Parse(bgId.Substring(2)) };
		
		var ret = Singleton<AssetBundleLoader>.I.Load<Texture2D>(kv.ToName(), bgId + type);
		return ret;
	}

	public static void LoadFromEpisodeBackgroundAsTexture2DAsync(this Ast key, string bgId, string type, System.Action<Texture2D> callback)
	{
		// The key is checked before any parsing, and on a mismatch the callback runs at once with
		// null, before this method returns.
		if (key != Ast.EpisodeBackground)
		{
			callback(null);
			return;
		}
		
		var kv = new AstKv() { key = key, value = int.Parse(bgId.Substring(2)) };
		
		// The AstKv itself, not its ToName, is passed to LoadAsync, and the callback receives
		// whatever the loader delivers.
		Singleton<AssetBundleLoader>.I.LoadAsync<Texture2D>(kv, bgId + type, (bg) =>
		{
			callback(bg);
			return;
		});
	}

	//エピソードのボス
	public static Texture2D LoadFromEpisodeCharacterAsTexture2D(this Ast key, string characterId, string characterImageId)
	{
		if (key != Ast.EpisodeCharacter)
			return null;
		
		// Unlike the background loaders, only one prefix character is stripped before the id is
		// parsed; characterImageId names the asset as given.
		var kv = new AstKv() { key = key, value = int.Parse(characterId.Substring(1)) };
		
		var ret = Singleton<AssetBundleLoader>.I.Load<Texture2D>(kv.ToName(), characterImageId);
		return ret;
	}

	public static void LoadFromEpisodeCharacterAsTexture2DAsync(this Ast key, string characterId, string characterImageId, System.Action<Texture2D> callback)
	{
		if (key != Ast.EpisodeCharacter)
		{
			callback(null);
			return;
		}
		
		var kv = new AstKv() { key = key, value = int.Parse(characterId.Substring(1)) };
		
		Singleton<AssetBundleLoader>.I.LoadAsync<Texture2D>(kv, characterImageId, (character) =>
		{
			callback(character);
			return;
		});
	}

	//
	//ストーリーガチャ
	//
	public enum StoryGachaType
	{
		WholeBody,		// 全身
		BustUp,			// バストアップ
		Word,			// 台詞
		EnglishName,	// 英名
		JapaneseName,	// 和名
		EndingName,		// 末尾#2
		VoiceActor,		// CV
		Rarity,			// レアリティ
		UnitType,		// ユニットタイプ
		Voice,			// 音声
		Json,			// json (将来性を考えて)
	}
	/// <summary>
	/// Gives the suffix that LoadFromStoryGachaInternal puts after the index, so index 3 with
	/// BustUp gives 3_bust_up. Unlisted values give an empty string, which leaves the name ending
	/// in an underscore.
	/// </summary>
	private static string ToStoryGachaType(StoryGachaType type)
	{
		switch (type)
		{
		case StoryGachaType.WholeBody:		return "whole_body";
		case StoryGachaType.BustUp:			return "bust_up";
		case StoryGachaType.Word:			return "word";
		case StoryGachaType.EnglishName:	return "name_en";
		case StoryGachaType.JapaneseName:	return "name_ja";
		case StoryGachaType.EndingName:		return "name_2";
		case StoryGachaType.VoiceActor:		return "voice_actor";
		case StoryGachaType.Rarity:			return "rarity";
		case StoryGachaType.UnitType:		return "unit_type";
		case StoryGachaType.Voice:			return "voice";
		case StoryGachaType.Json:			return "json";
		default:							return string.Empty;
		}
	}

    //ストーリーガチャ 番号のテクスチャ
    public static Texture2D LoadFromStoryGachaNumberAsTexture2D(this Ast key, int storyId)
    {
        if (key != Ast.StoryGacha)
            return null;
        
        var kv = new AstKv() { key = key, value = storyId };

        // Every story bundle holds its number texture under the fixed asset name number.
        return Singleton<AssetBundleLoader>.I.Load<Texture2D>(kv.ToName(), "number");
    }

    /// <summary>
    /// Loads as Object so each typed wrapper can cast with as. An asset of a different type comes
    /// back as null instead of throwing.
    /// </summary>
    private static Object LoadFromStoryGachaInternal(Ast key, int storyId, int index, StoryGachaType type)
	{
		if (key != Ast.StoryGacha)
			return null;
		
		var kv = new AstKv() { key = key, value = storyId };
		
	    // Object をロード
		return Singleton<AssetBundleLoader>.I.Load<Object>(kv.ToName(), string.Format("{0}_{1}", index, ToStoryGachaType(type)));
	}
	
	public static Texture2D LoadFromStoryGachaAsTexture2D(this Ast key, int storyId, int index, StoryGachaType type)
	{
		return LoadFromStoryGachaInternal(key, storyId, index, type) as Texture2D;
	}

	public static AudioClip LoadFromStoryGachaAsVoice(this Ast key, int storyId, int index)
	{
		return LoadFromStoryGachaInternal(key, storyId, index, StoryGachaType.Voice) as AudioClip;
	}

	public static TextAsset LoadFromStoryGachaAsTextAsset(this Ast key, int storyId, int index)
	{
		return LoadFromStoryGachaInternal(key, storyId, index, StoryGachaType.Json) as TextAsset;
	}

	//エピソードのボイス
	public static AudioClip LoadFromEpisodeVoiceAsVoice(this Ast key, string voiceBundleId, string voiceId)
	{
		if (key != Ast.EpisodeVoice)
			return null;
		
		// As with the episode character, one leading character of voiceBundleId is stripped to get
		// the bundle number, and voiceId is the asset name.
		var kv = new AstKv() { key = key, value = int.Parse(voiceBundleId.Substring(1)) };
		
		var ret = Singleton<AssetBundleLoader>.I.Load<AudioClip>(kv.ToName(), voiceId);
		return ret;
	}

	public static TextAsset LoadFromTrailerAsTextAsset (this Ast key, int trailId)
	{
		if (key != Ast.Trailer)
			return null;
		
		var kv = new AstKv() { key = key, value = trailId };
		
		// Trailer ids are padded to ten digits after trail, so id 4 loads trail0000000004 from the
		// bundle for id 4.
		var ret = Singleton<AssetBundleLoader>.I.Load<TextAsset>(kv.ToName(), string.Format("trail{0:0000000000}", trailId));
		return ret;
	}

	public static void LoadFromTrailereAsTextAssetAsync(this Ast key, int trailId, System.Action<TextAsset> callback)
	{
		if (key != Ast.Trailer)
		{
			callback(null);
			return;
		}
		
		var kv = new AstKv() { key = key, value = trailId };
		
		// Builds the same asset name as the synchronous trailer loader, but through LoadAsync with
		// the AstKv.
		Singleton<AssetBundleLoader>.I.LoadAsync<TextAsset>(kv, string.Format("trail{0:0000000000}", trailId), (textAsset) =>
		{
			callback(textAsset);
			return;
		});
	}

	//戦闘前の配置情報
	public static TextAsset LoadFromBattleFieldPositionAsTextAsset(this Ast key, int mapId)
	{
		if (key != Ast.BattleFieldPosData)
			return null;
		
		var kv = new AstKv() { key = key, value = mapId };
		
		// The asset name follows the fp scheme used by the BattleFieldPosData case in Load, so
		// both routes reach the same asset.
		var ret = Singleton<AssetBundleLoader>.I.Load<TextAsset>(kv.ToName(), string.Format("fp{0:0000000000}", mapId));
		return ret;
	}
	
	public static void LoadFromBattleFieldPositionAsTextAssetAsync(this Ast key, int mapId, System.Action<TextAsset> callback)
	{
		if (key != Ast.BattleFieldPosData)
		{
			callback(null);
			return;
		}
		
		var kv = new AstKv() { key = key, value = mapId };
		
		Singleton<AssetBundleLoader>.I.LoadAsync<TextAsset>(kv, string.Format("fp{0:0000000000}", mapId), (textAsset) =>
		{
			callback(textAsset);
			return;
		});
	}
	
	//戦闘前の配置情報
	public static void LoadFromBattleFieldPositionAsTextAssetAsync(this Ast key, BundleInfo bundleInfo, System.Action<TextAsset> callback)
    {
    	if (key != Ast.BattleFieldPosData)
    	{
    		callback(null);
    		return;
    	}

    	// This overload skips AstKv entirely: bundleInfo selects the bundle, and its key field is
    	// also used as the asset name.
    	Singleton<AssetBundleLoader>.I.LoadAsyncByBundleInfo<TextAsset>(bundleInfo, bundleInfo.key, (textAsset) =>
    	{
    		callback(textAsset);
    		return;
    	});
    }
	
	//BGM
	public static void LoadFromBgmAsAsync(this Ast key, string bgmId, System.Action<AudioClip> callback)
	{
		if (key != Ast.Bgm)
		{
			callback(null);
			return;
		}

		// bgmId has one leading character stripped, and the numeric rest picks the bundle; the
		// whole bgmId is the asset name in the async path.
		var kv = new AstKv() { key = key, value = int.Parse(bgmId.Substring(1)) };
		var value = kv.value;
		// These five ids come from App.GetBgmAudioClip instead of a bundle, and the callback runs
		// before this method returns. All other ids load asynchronously.
		if (value == 1
		||	value == 2
		||	value == 5
		||	value == 6
		||	value == 19)
		{
			var clip = App.GetBgmAudioClip(value, false);
			if (callback != null)
				callback(clip);
		}
		else
		{
			Singleton<AssetBundleLoader>.I.LoadAsync<AudioClip>(kv, bgmId, (voice) =>
			{
				callback(voice);
				return;
			});
		}
	}
	
	//イベントストーリーのボイス
	public static void LoadFromEpisodeVoiceAsVoiceAsync(this Ast key, string voiceBundleId, string voiceId, System.Action<AudioClip> callback)
	{
		if (key != Ast.EpisodeVoice)
		{
			callback(null);
			return;
		}
		
		var kv = new AstKv() { key = key, value = int.Parse(voiceBundleId.Substring(1)) };
		
		Singleton<AssetBundleLoader>.I.LoadAsync<AudioClip>(kv, voiceId, (voice) =>
		{
			callback(voice);
			return;
		});
	}

	//ステージマップ
	public static void LoadFromStageMapAsSpriteAsync(this Ast key, int storyId, System.Action<Sprite> callback)
	{
		if (key != Ast.StageMap)
		{
			callback(null);
			return;
		}
		
		var kv = new AstKv() { key = key, value = storyId };

		// A failed load passes null to the callback. The pivot is top-centre, so the map hangs
		// down from its top edge.
		Singleton<AssetBundleLoader>.I.LoadAsync<Texture2D>(kv, "map" + storyId, (tex) =>
		{
			if (tex == null)
			{
				callback(null);
				return;
			}
			// The sprite spans the whole texture at one pixel per world unit.
			var rect = new Rect(0,0,tex.width,tex.height);
			var pivot = new Vector2(0.5f,1.0f);
			var ret =Sprite.Create(tex,rect,pivot,1.0f);

			callback(ret);
			return;
		});
	}
	
	//キャラテクスチャを読もうとするが・・・
	public static Sprite LoadFromCharaAsSprite(this Ast key, int charaImageId, CharactersType type)
	{
		if (key != Ast.Characters)
			return null;
		
		var kv = new AstKv() { key = key, value = charaImageId };
		
		// The asset name is prefix plus id, so Full with 8 loads f8. The sprite is pivoted at its
		// centre, unlike the top-centre pivot of stage maps.
		var ret = Singleton<AssetBundleLoader>.I.Load<Texture2D>(kv.ToName(), ToStringCharactersType(type) + charaImageId);
		
		if (ret != null )
		{
			var rect = new Rect(0,0,ret.width,ret.height);
			var pivot = new Vector2(0.5f,0.5f);
			var result =Sprite.Create(ret,rect,pivot,1.0f);
			
			return result;
		}
		
		return null;
	}
	
	public static void LoadFromCharaAsSpriteAsync(this Ast key, int charaImageId, CharactersType type, System.Action<Sprite> callback)
	{
		if (key != Ast.Characters)
		{
			callback(null);
			return;
		}
		
		var kv = new AstKv() { key = key, value = charaImageId };
		
		// Uses the same prefix-plus-id naming as the synchronous sprite loader, but gets the
		// bundle from the AstKv through LoadAsync.
		Singleton<AssetBundleLoader>.I.LoadAsync<Texture2D>(kv, ToStringCharactersType(type) + charaImageId, (tex) =>
		{
			// As in the synchronous overload, a missing texture gives null.
			if (tex == null)
			{
				callback(null);
				return;
			}
			var rect = new Rect(0,0,tex.width,tex.height);
			var pivot = new Vector2(0.5f,0.5f);
			var ret =Sprite.Create(tex,rect,pivot,1.0f);
			
			callback(ret);
			return;
		});
	}
	
	/// <summary>
	/// Returns the raw texture, with no Sprite wrapping, from the same bundle and name as
	/// LoadFromCharaAsSprite.
	/// </summary>
	public static Texture2D LoadFromCharaAsTexture2D(this Ast key, int charaImageId, CharactersType type)
	{
		if (key != Ast.Characters)
			return null;
		
		var kv = new AstKv() { key = key, value = charaImageId };
		
		return Singleton<AssetBundleLoader>.I.Load<Texture2D>(kv.ToName(), ToStringCharactersType(type) + charaImageId);
	}
	
	//スキルのテクスチャ
	public static Sprite LoadFromSkillAsSprite(this Ast key, int skillId, string value)
	{
		if (key != Ast.Skill)
			return null;
		
		// The bundle path is built from the key name rather than AstKv, so skill 42 reads from
		// Skill/skill0000000042; value is the asset name inside it.
		var ret = Singleton<AssetBundleLoader>.I.Load<Texture2D>(
			key.ToString() + "/" + string.Format("skill{0:0000000000}", skillId), value);
		
		if (ret != null )
		{
			var rect = new Rect(0,0,ret.width,ret.height);
			var pivot = new Vector2(0.5f,0.5f);
			var result =Sprite.Create(ret,rect,pivot,1.0f);
			
			return result;
		}
		
		return null;
	}
	
	public static Texture2D LoadFromSkill(this Ast key, int skillId, string value)
	{
		if (key != Ast.Skill)
			return null;

		// Same path scheme as LoadFromSkillAsSprite, returning the texture without a Sprite.
		return Singleton<AssetBundleLoader>.I.Load<Texture2D>(
			key.ToString() + "/" + string.Format("skill{0:0000000000}", skillId), value);
	}
	
	//エピソードボードのテクスチャ
	public static Sprite LoadFromEpisodeBoardAsSprite(this Ast key, int episodeBoardId, string episode)
	{
		if (key != Ast.EpisodeBoard)
			return null;

		var kv = new AstKv() { key = key, value = episodeBoardId };

		// The path is EpisodeBoard/ followed by eb and the ten-digit id, and episode names the
		// texture inside it.
		var ret = Singleton<AssetBundleLoader>.I.Load<Texture2D>(
			key.ToString() + "/" + string.Format("eb{0:0000000000}", episodeBoardId), episode);
		
		if (ret != null )
		{
			var rect = new Rect(0,0,ret.width,ret.height);
			var pivot = new Vector2(0.5f,0.5f);
			var result =Sprite.Create(ret,rect,pivot,1.0f);
			
			return result;
		}

		return null;
	}
	
	public static GameObject LoadFromSkillEffect(this Ast key, int skillId, string value)
	{
		if (key != Ast.Skill)
			return null;

		// Reads a GameObject, such as an effect prefab, from the same per-skill bundle as the
		// skill textures.
		return Singleton<AssetBundleLoader>.I.Load<GameObject>(
			key.ToString() + "/" + string.Format("skill{0:0000000000}", skillId), value);
	}
	
	/// <summary>
	/// value is always the asset name. Most bundles come from key.Create(0).ToName(), that is the
	/// AstKv for id 0, but FarmGolemAtlas uses the bare key name as its bundle path. Other keys
	/// return null.
	/// </summary>
	public static Object LoadFromStringValue(this Ast key, string value)
	{
		switch (key)
		{
		case Ast.FarmItemAtlas:
		    return Singleton<AssetBundleLoader>.I.Load<exAtlas>(key.Create(0).ToName(), value);
		case Ast.FarmItemAnim:
			return Singleton<AssetBundleLoader>.I.Load<exSpriteAnimClip>(key.Create(0).ToName(), value);
		case Ast.FarmGolemAtlas:
		    return Singleton<AssetBundleLoader>.I.Load<exAtlas>(key.ToString(), value);
		case Ast.FarmBgAtlas:
			return Singleton<AssetBundleLoader>.I.Load<exAtlas>(key.Create(0).ToName(), value);
		case Ast.FarmBgTexture:
		    return Singleton<AssetBundleLoader>.I.Load<Texture2D>(key.Create(0).ToName(), value);
		default:
		    return null;
		}
	}

	//
	//	戦闘
	//
	public static Object LoadBattleLightmap(this Ast key, int fieldId, string value)
	{
		// The key argument is not used; field 3 reads from BattleLightmap/f0000000003_lightmap.
		return Singleton<AssetBundleLoader>.I.Load<Object>(
			"BattleLightmap/" + string.Format("f{0:0000000000}_lightmap", fieldId), value);
	}

	public static Object LoadBattleField(this Ast key, int fieldId, string value)
	{
		// Loads a GameObject from BattleField/ followed by f and the ten-digit field id; the key
		// argument is not used.
		return Singleton<AssetBundleLoader>.I.Load<GameObject>(
			"BattleField/" + string.Format("f{0:0000000000}", fieldId), value);
	}
	
	/// <summary>
	/// ゴーレム関連のファイル
	/// </summary>
	public static Object LoadGolemAll(this Ast key, int lv, Unit.Type type)
	{
		// Every full golem model shares one bundle; the asset is the unit type name followed by
		// the level, such as the type name then 2 for level 2.
		var path = "GolemModel/All";
		var go = Singleton<AssetBundleLoader>.I.Load<GameObject>(path, type.ToString() + lv.ToString());

		return go;
	}
	
	public static Object LoadGolemParts(this Ast key, UnitModelBoneType boneType, int lv, Unit.Type unitType, string value)
	{
		// The path nests bone and level, as in
		// GolemModel/Parts/{bone}/Lv{lv}/{bone}{unitType}{lv}, and value names the asset.
		var go = Singleton<AssetBundleLoader>.I.Load<GameObject>(
			"GolemModel/Parts/" + boneType.ToString() + "/" + "Lv" + lv + "/" + boneType.ToString() + unitType.ToString() + lv.ToString(), value);
			
		return go;
	}

	public static Object LoadGolemSkeleton(this Ast key, UnitModelBoneType boneType)
	{
		// Each bone type has a single skeleton bundle whose asset is always named skeleton.
		var go = Singleton<AssetBundleLoader>.I.Load<GameObject>(
			"GolemModel/Parts/" + boneType.ToString() + "/" + boneType.ToString() + "Skeleton", "skeleton");
		
		return go;
	}
	
	public static Object LoadGolemAnimation(this Ast key, string animType, UnitModelBoneType boneType, Unit.Type unitType)
	{
		var path = "GolemModel/All";
		
		// The Combine controller name comes from UnitTypeHelper.TypeToParam. Any other animType is
		// joined directly to the unit type name.
		if (animType == "Combine")
		{
			return Singleton<AssetBundleLoader>.I.Load<RuntimeAnimatorController>(path, 
				Singleton<UnitTypeHelper>.I.TypeToParam(boneType, unitType));
		}

		return Singleton<AssetBundleLoader>.I.Load<RuntimeAnimatorController>(path, animType + unitType.ToString());
	}

	// ガチャモデル
	public static Object LoadGachaModel(this Ast key, string modelType, string value)
	{
		// modelType picks a subfolder under GachaModel, and value names the asset within it.
		return Singleton<AssetBundleLoader>.I.Load<GameObject>(
			"GachaModel/" + modelType, value);
	}
	
	//*****************************
	//
	//	AstKv関連 ここまで
	//
	
	public static AstKv Create(this Ast key, int value = 0)
	{
    	// value defaults to 0, which is the id LoadFromStringValue relies on to pick its farm
    	// bundles.
    	return new AstKv() { key = key, value = value };
    }
    
    public static AstKv CreateFromStr(this Ast key, string value)
    {
    	// Sets strValue only, so value keeps its default.
    	return new AstKv() { key = key, strValue = value };
    }
}
