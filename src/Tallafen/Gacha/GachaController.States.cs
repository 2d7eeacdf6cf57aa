/*
 * Five states of the GachaController state machine, one per gacha screen. Each OnEnter switches
 * the controller's UI mode, records the view as CurrentView and opens it, and each OnExit clears
 * CurrentView and closes that view. The pack and single draw states share the effect UI mode, both
 * result states share the result UI mode, and the top state has its own.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Gacha
{
	public class State_Pack : State<GachaController>
	{
		public State_Pack (){}
		public override void OnEnter (){
			Owner.SetEffectViewUI();
			Owner.CurrentView = Owner.PackView;
			Owner.PackView.Open();
		}
		public override void OnExit (){
			Owner.CurrentView = null;
			Owner.PackView.Close();
		}
	}
	public class State_Result : State<GachaController>
	{
		public State_Result (){}
		public override void OnEnter (){
			Owner.SetResultViewUI();
			Owner.CurrentView = Owner.ResultView;
			Owner.ResultView.Open();
		}
		public override void OnExit (){
			Owner.CurrentView = null;
			Owner.ResultView.Close();
		}
	}
	public class State_ResultPack : State<GachaController>
	{
		public State_ResultPack (){}
		public override void OnEnter (){
			Owner.SetResultViewUI();
			Owner.CurrentView = Owner.ResultPackView;
			Owner.ResultPackView.Open();
		}
		public override void OnExit (){
			Owner.CurrentView = null;
			Owner.ResultPackView.Close();
		}
	}
	public class State_Single : State<GachaController>
	{
		public State_Single (){}
		public override void OnEnter (){
			Owner.SetEffectViewUI();
			Owner.CurrentView = Owner.SingleView;
			Owner.SingleView.Open();
		}
		public override void OnExit (){
			Owner.CurrentView = null;
			Owner.SingleView.Close();
		}
	}
	public class State_Top : State<GachaController>
	{
		public State_Top (){}
		public override void OnEnter (){
			Owner.SetTopViewUI();
			Owner.CurrentView = Owner.TopView;
			Owner.TopView.Open();
		}
		public override void OnExit (){
			Owner.CurrentView = null;
			Owner.TopView.Close();
		}
	}
}
