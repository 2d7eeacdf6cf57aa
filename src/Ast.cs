/// <summary>
/// アセットバンドルの種類。AstKv.ToName gives each kind's bundle path.
/// </summary>
public enum Ast
{
	/// <summary>
	/// Members are numbered from 0 in declared order, Bgm 0 through FarmBgTexture 26, so inserting
	/// one mid-list renumbers every member after it.
	/// </summary>
	Bgm,
	CharaThumbs,
	Characters,
	Character,
	CharaBody,
	CharaBodyMaterial,
	Weapon,
	WeaponEffect,
	NinaVoice,
	Skill,
	StageMap,
	StoryGacha,
	Trailer,
	EpisodeVoice,
	EpisodeCharacter,
	EpisodeBackground,
	EpisodeBoard,
	BattleField,
	BattleLightmap,
	BattleFieldPosData,
	GolemModel,
	GolemAnimation,
	FarmItemAtlas,
	FarmItemAnim,
	FarmGolemAtlas,
	FarmBgAtlas,
	FarmBgTexture,
}
