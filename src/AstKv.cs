/// <summary>
/// Builds the load path string for an asset identified by an Ast key plus a numeric or string
/// value. For most keys the path is a folder named after the key plus a prefix and the value padded
/// to ten digits. Some keys ignore the value or share one fixed path. Keys not listed return null.
/// </summary>
public class AstKv
{
	public Ast key;
	public int value;
	public string strValue;
	
	public string ToName ()
	{
		switch (this.key) {
			case Ast.StageMap:
				// No padding here: value 12 gives "Quest/map/map12".
				return "Quest/map/" + "map" + this.value;
				
			case Ast.Bgm:
				// This yields the same path App uses for Resources BGM, for example 5 gives
				// "Bgm/m0000000005".
				return "Bgm/" + string.Format ("m{0:0000000000}", this.value);
				
			case Ast.CharaThumbs:
				return "CharaThumbs/" + string.Format ("CharaThumbs{0:0000000000}", this.value);
				
			case Ast.Skill:
				return this.key.ToString () + "/" + string.Format ("skill{0:0000000000}", this.value);
				
			case Ast.Characters:
				return this.key.ToString () + "/" + string.Format ("chara{0:0000000000}", this.value);

			case Ast.NinaVoice:
				// The value is ignored, so every NinaVoice request resolves to the single path
				// "NinaVoice/NinaVoice".
				return this.key.ToString () + "/" + this.key.ToString ();

			case Ast.EpisodeVoice:
				return this.key.ToString () + "/" + string.Format ("v{0:0000000000}", this.value);
			case Ast.EpisodeCharacter:
				return this.key.ToString () + "/" + string.Format ("c{0:0000000000}", this.value);
			case Ast.EpisodeBackground:
				return this.key.ToString () + "/" + string.Format ("bg{0:0000000000}", this.value);
				
			case Ast.BattleField:
				return this.key.ToString () + "/" + string.Format ("f{0:0000000000}", this.value);
				
			case Ast.BattleLightmap:
				return this.key.ToString () + "/" + string.Format ("f{0:0000000000}_lightmap", this.value);
				
			case Ast.BattleFieldPosData:
				return this.key.ToString () + "/" + string.Format ("fp{0:0000000000}", this.value);
				
			case Ast.Trailer:
				return this.key.ToString () + "/" + string.Format ("trail{0:0000000000}", this.value);
				
			case Ast.StoryGacha:
				return this.key.ToString () + "/" + string.Format ("sg{0:0000000000}", this.value);
				
			case Ast.EpisodeBoard:
				return this.key.ToString () + "/" + string.Format ("eb{0:0000000000}", this.value);
				
			case Ast.GolemModel:
			case Ast.GolemAnimation:
                    // Both golem keys use the GolemModel folder and the string value, and ignore
                    // the numeric value.
                    return Ast.GolemModel.ToString() + "/" + this.strValue;

			case Ast.FarmItemAtlas:
			case Ast.FarmItemAnim:
				// Item atlas and animation share one path, as do the two background keys below, so
				// their values are ignored.
				return "Farm/" + "FarmItem";

			case Ast.FarmGolemAtlas:
				return "Farm/" + this.key.ToString();
				
			case Ast.FarmBgAtlas:
			case Ast.FarmBgTexture:
				return "Farm/" + "FarmBg";
				
			default:
				return null;
		}
	}
}
