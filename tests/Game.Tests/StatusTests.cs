using Xunit;
using static Game.Tests.HostRun;

namespace Game.Tests
{
	// The status screen and what opens from its top menu, from the farm of the stored account, each run a fresh host process.
	public class StatusTests
	{
		private const string Top = "StatusController/m_TopView/";
		private const string MyStatus = "StatusController/m_MyStatusView/m_myStatusController/";

		private static string Status(params string[] commands)
		{
			return Run(LogInToFarm.Concat(new[] { "tap StatusButton", "wait 4" }).Concat(commands).Append("screen").ToArray());
		}

		[Fact]
		public void StatusShowsThePlayersNameAndExperience()
		{
			string output = Status();

			Assert.Contains("POST /ajax/chat/list 200", output);
			Assert.Contains("StatusController/m_MyStatusView/m_myStatusController/m_myStatus/m_myName  \"ひきつぎ\"", output);
			Assert.Contains("StatusController/m_MyStatusView/m_myStatusController/m_myStatus/m_nexExpValue  \"100\"", output);
			Assert.Contains("UiHeader/Background/Title  \"ステイタス\"", output);
			// the leader's thumb and the settings' frame-rate slider are built from their scene content
			Assert.Contains("m_myStatus/m_LeaderChara/LeaderThumb/m_unitIcon", output);
			Assert.DoesNotContain("Exception:", output);
			Assert.Equal("TallafenStatus", SceneAtEnd(output));
		}

		[Fact]
		public void MyStatusSavesTheAppealAndChoosesTheLeader()
		{
			string output = Status("tap " + Top + "m_myStatus", "wait 1",
				"type Hello friends", "tap " + MyStatus + "m_appealStatus", "wait 1",
				"tap " + MyStatus + "m_myStatus/m_LeaderChara", "wait 1",
				"tap StatusController/m_LeaderListView/m_SlideFramePrefab(Clone)/SlideOrigin/th000", "wait 1",
				"tap StatusController/m_LeaderSetView/m_setButton", "wait 1");

			Assert.Contains("POST /ajax/user/updateappeal 200", output);
			Assert.Contains(MyStatus + "m_appealStatus/m_apl  \"Hello friends\"", output);
			Assert.Contains(MyStatus + "m_achievementStatus/m_achieveMaxCount  \"40\"", output);
			// the player's chat stamps, from chat/status
			Assert.Contains(MyStatus + "m_chatSelectView/m_chats1/Text  \"ありがとう！\"", output);
			// the leader list's thumb opens the leader's page, whose button sends the choice
			Assert.Contains("StatusController/m_LeaderSetView/m_lv  \"1/<color=#fe8422>30</color>\"", output);
			Assert.Contains("POST /ajax/user/leader-select 200", output);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void LockingAUnitShowsItLockedInTheLeaderList()
		{
			const string Icon = "StatusController/m_LeaderListView/m_SlideFramePrefab(Clone)/SlideOrigin/th000/m_lockIcon";
			string output = Status("tap " + Top + "m_myStatus", "wait 1", "tap " + MyStatus + "m_myStatus/m_LeaderChara", "wait 1", "screen",
				"tap StatusController/m_LeaderListView/m_SlideFramePrefab(Clone)/SlideOrigin/th000", "wait 1",
				"tap StatusController/m_LeaderSetView/m_lock", "wait 1", "tap UiController/UiMainView/TopOrigin/UiHeader/BackButton", "wait 1");
			string[] screens = output.Split("> screen");

			Assert.DoesNotContain(Icon, screens[1]);
			// the lock sent, and the unit's thumb in the list drawn again from the charas it answered
			Assert.Contains("POST /ajax/chara/lock 200", screens[1]);
			Assert.Contains(Icon, screens[2]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void FriendsSearchFollowAndList()
		{
			const string Friend = "StatusController/m_FriendTopView/";
			const string Search = Friend + "m_friendSearchView/";
			const string Row = "StatusController/m_friendListView/TopOrigin/m_SlideFramePrefab(Clone)/SlideOrigin/m_userStatusBoxPrefab(Clone)/m_name  \"ルナ\"";
			string output = Status("tap " + Top + "m_friend", "wait 1",
				"tap " + Friend + "FollowerListButton", "wait 1", "screen", "tap UiController/UiMainView/TopOrigin/UiHeader/BackButton", "wait 1",
				"tap " + Friend + "SearchButton", "wait 0.5", "type T9", "tap " + Search + "m_friendBox", "tap " + Search + "OKButton", "wait 1", "screen", "tap ButtonOk", "wait 0.5",
				"type T2", "tap " + Search + "m_friendBox", "tap " + Search + "OKButton", "wait 1",
				"tap " + Search + "m_followButton", "wait 1", "tap ButtonOk", "wait 0.5",
				"tap " + Friend + "FollowListButton", "wait 1");
			string[] screens = output.Split("> screen");

			// the follower list; a code that no one has gives the server's message in the game's popup
			Assert.Contains("POST /ajax/friend/followerlist 200", screens[0]);
			Assert.Contains(Row, screens[1]);
			Assert.Contains("PopupDialog(Clone)/m_popup/Desc  \"該当するユーザーが見つかりませんでした。\"", screens[2]);
			Assert.DoesNotContain(Row, screens[2]);
			// found, followed, and in the follow list
			Assert.Contains("POST /ajax/friend/follow 200", screens[2]);
			Assert.Contains(Friend + "m_followPeople/m_countText  \"1\"", screens[3]);
			Assert.Contains(Row, screens[3]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void MessagesListTheMutualFriendsAndOpenOne()
		{
			const string Friend = "StatusController/m_FriendTopView/";
			string output = Status("tap " + Top + "m_friend", "wait 1",
				"type T2", "tap " + Friend + "SearchButton", "tap " + Friend + "m_friendSearchView/m_friendBox", "tap " + Friend + "m_friendSearchView/OKButton", "wait 1",
				"tap " + Friend + "m_friendSearchView/m_followButton", "wait 1", "tap ButtonOk", "wait 0.5",
				"tap " + Friend + "MessageListButton", "wait 1",
				"tap StatusController/m_friendListView/TopOrigin/m_SlideFramePrefab(Clone)/SlideOrigin/m_userStatusBoxPrefab(Clone)", "wait 1");

			// who follows back is in the message list; its row opens the messages with them
			Assert.Contains("POST /ajax/friend/mutuallist 200", output);
			Assert.Contains("POST /ajax/friend/messagelist 200", output);
			Assert.Contains("UiHeader/Background/Title  \"メッセージ\"", output);
			Assert.Contains("StatusController/m_MessageView/m_rowRoot/m_messageRowPrefab(Clone)/m_body  \"フォローありがとう！\"", output);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void AMessageTypedIsConfirmedSentAndListed()
		{
			const string Friend = "StatusController/m_FriendTopView/";
			const string Body = "StatusController/m_MessageView/m_rowRoot/m_messageRowPrefab(Clone)/m_body  \"こんにちは！\"";
			string output = Status("tap " + Top + "m_friend", "wait 1",
				"type T2", "tap " + Friend + "SearchButton", "tap " + Friend + "m_friendSearchView/m_friendBox", "tap " + Friend + "m_friendSearchView/OKButton", "wait 1",
				"tap " + Friend + "m_friendSearchView/m_followButton", "wait 1", "tap ButtonOk", "wait 0.5",
				"tap " + Friend + "MessageListButton", "wait 1",
				"tap StatusController/m_friendListView/TopOrigin/m_SlideFramePrefab(Clone)/SlideOrigin/m_userStatusBoxPrefab(Clone)", "wait 1",
				"type こんにちは！", "tap StatusController/m_MessageView/MessageInputBox", "wait 1", "screen",
				"tap UiController/PopupView/SendMessageConfPopup/MessageSubmitButton", "wait 2");
			string[] screens = output.Split("> screen");

			// the text typed waits in the confirmation popup; sent, the list read again shows it
			Assert.Contains("UiController/PopupView/SendMessageConfPopup/MessageSubmitButton", screens[1]);
			Assert.DoesNotContain(Body, screens[1]);
			Assert.Contains("POST /ajax/friend/sendmessage 200", screens[1]);
			Assert.Contains("POST /ajax/friend/messagelist 200", screens[1]);
			Assert.Contains(Body, screens[2]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void PresentsAcceptOneThenAll()
		{
			const string Presents = "StatusController/m_PresentView/m_presentController/";
			const string Rows = Presents + "SlideFrame/SlideOrigin/PresentRows/m_resentListRowPrefab(Clone)";
			string output = Status("tap " + Top + "m_present", "wait 1", "screen",
				"tap " + Rows + "/btn", "wait 1", "screen", "tap ButtonOk", "wait 0.5",
				"tap " + Presents + "AllAcceptButton", "wait 1", "tap ButtonOk", "wait 0.5",
				"tap UiController/UiMainView/TopOrigin/UiHeader/BackButton", "wait 1",
				"tap " + Top + "m_myStatus", "wait 1", "tap " + MyStatus + "m_myStatus/m_LeaderChara", "wait 1");
			string[] screens = output.Split("> screen");

			Assert.Contains(Rows + "/m_title  \"クッキー ×5\"", screens[1]);
			Assert.Contains(Rows + "/m_title  \"ルナ\"", screens[1]);
			// the first accepted: the game's popup, and the list without it
			Assert.Contains("POST /ajax/present/accept 200", screens[1]);
			Assert.Contains("PopupDialog(Clone)/m_popup/Desc  \"プレゼントを受け取りました。\"", screens[2]);
			Assert.DoesNotContain(Rows + "/m_title  \"クッキー ×5\"", screens[2]);
			Assert.Contains(Rows + "/m_title  \"クッキー ×10\"", screens[2]);
			// then all: none left, and the chara received is in the player's charas (the leader list: the stored four and one more)
			Assert.Contains("POST /ajax/present/all-accept 200", screens[2]);
			Assert.Contains(Presents + "m_noPresentText", screens[3]);
			Assert.DoesNotContain(Rows, screens[3]);
			Assert.Contains("StatusController/m_LeaderListView/charaCount  \"5/50\"", screens[3]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void CookieShopListsTheProductsAndAPurchaseStaysUnpaid()
		{
			const string Row = "StatusController/m_CookieView/m_cookieController/m_cookiePriceView/m_cookiePriceList(Clone)";
			string output = Status("tap " + Top + "m_cookie", "wait 1.5", "tap " + Row + "/kounyu", "wait 1");

			Assert.Contains("POST /ajax/billingproduct/list 200", output);
			Assert.Contains(Row + "/CookieAmountText  \"クッキー10個\"", output);
			Assert.Contains(Row + "/CookiepPiceText  \"600円（税込660円）\"", output);
			// the age check passes, the device is asked and answers unpaid: no cookies, no "bought" message
			Assert.Contains("POST /ajax/userage/my 200", output);
			Assert.Contains("Native.RequestPurchase cookie.10 (not paid)", output);
			Assert.DoesNotContain("購入しました", output);
			Assert.Contains("UiHeader/m_Cookie/m_Count  \"50\"", output);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void APlayerWithNoBirthdayGivesItInTheAgeDialogBeforeBuying()
		{
			const string Age = "UiController/PopupView/PopupDialog(Clone)/m_popup/AgeDialog/";
			const string Buy = "tap StatusController/m_CookieView/m_cookieController/m_cookiePriceView/m_cookiePriceList(Clone)/kounyu";
			string output = Run(LogInToFarm.Select(c => c == "type player@game.example" ? "type rival@game.example" : c).Concat(new[] {
				"tap StatusButton", "wait 4", "tap " + Top + "m_cookie", "wait 1.5", Buy, "wait 1", "screen",
				"type 2000", "tap " + Age + "m_YyyyBorder", "wait 0.5", "type 4", "tap " + Age + "m_MmBorder", "wait 0.5",
				"tap " + Age + "AgeYesButton", "wait 0.5", "screen", "tap ButtonYes", "wait 1", "screen", "tap ButtonClose", "wait 0.5",
				Buy, "wait 1" }).ToArray());
			string[] screens = output.Split("> screen");

			// the rival has no birthday recorded: the age dialog, and no purchase asked of the device
			Assert.Contains("POST /ajax/userage/my 200", screens[0]);
			Assert.Contains(Age + "m_Yyyy  \"0000\"", screens[1]);
			Assert.DoesNotContain("Native.RequestPurchase", screens[0]);
			// the year and month typed, confirmed, and kept by the server
			Assert.Contains("PopupDialog(Clone)/m_popup/Desc  \"生年月日は2000年4月でよろしいですか？\"", screens[2]);
			Assert.Contains("POST /ajax/userage/updatebirthday 200", screens[2]);
			Assert.Contains("PopupDialog(Clone)/m_popup/Desc  \"生年月日を登録しました。\"", screens[3]);
			// the next purchase passes the age check and stays unpaid
			Assert.Contains("Native.RequestPurchase cookie.10 (not paid)", screens[3]);
			Assert.DoesNotContain("購入しました", output);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void SettingsKeepTheMusicVolumeAndFrameRateAndClearTheCache()
		{
			string output = Status("tap " + Top + "m_setting", "wait 1.5",
				"tap StatusController/m_SettingView/m_SlideFrame/SlideOrigin/m_settingSoundPrefab(Clone)/Bgm/m_Icon", "wait 1",
				"tap StatusController/m_SettingView/m_SlideFrame/SlideOrigin/Frame/m_settingFrameRatePrefab(Clone)/m_Icon", "wait 1",
				"tap StatusController/m_SettingView/CacheClearButton", "wait 1", "screen", "tap ButtonYes", "wait 6");

			// a tap (at the screen's centre) sets the middle point of each slider (music, frame rate), which the server keeps
			Assert.Equal(2, output.Split("POST /ajax/usersetting/replace 200").Length - 1);
			// the cache cleared after the game's question, the game starts again from the opening
			Assert.Contains("PopupDialog(Clone)/m_popup/Desc  \"キャッシュを削除しますか？", output);
			Assert.Contains("POST /ajax/bundle/list 200", output.Substring(output.IndexOf("> tap ButtonYes")));
			Assert.Equal("TallafenOpening", SceneAtEnd(output));
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void SerialCodeWrongThenAccepted()
		{
			const string Popup = "UiController/PopupView/SerialInputPopup/";
			string output = Status("tap " + Top + "m_serial", "wait 1",
				"tap StatusController/m_SerialView/m_SlideFrame/SlideOrigin/m_serialBoxPrefab(Clone)", "wait 1",
				"type 99999999", "tap " + Popup + "m_CodeBox", "tap " + Popup + "m_SubmitButton", "wait 1", "screen", "tap ButtonOk", "wait 0.5",
				"type 12345678", "tap " + Popup + "m_CodeBox", "tap " + Popup + "m_SubmitButton", "wait 1");
			string[] screens = output.Split("> screen");

			Assert.Contains("POST /ajax/campaign/list 200", screens[0]);
			// a wrong code: the server's error in the game's popup, over the code typed
			Assert.Contains("POST /ajax/campaign/input 200", screens[0]);
			Assert.Contains(Popup + "m_codeText  \"99999999\"", screens[1]);
			Assert.Contains("PopupDialog(Clone)/m_popup/Desc  \"シリアルコードが正しくありません。\"", screens[1]);
			// the campaign's code is taken
			Assert.Contains("PopupDialog(Clone)/m_popup/Desc  \"シリアルコードを受け付けました。\"", screens[2]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void AccountTransferShowsTheGameAccountInUse()
		{
			string output = Status("tap " + Top + "m_setting", "wait 1.5", "tap StatusController/m_SettingView/AdvancedButton", "wait 1.5");

			Assert.Contains("POST /ajax/advanced/already 200", output);
			Assert.Contains("StatusController/m_AdvancedView/m_advancedAlreadyView/m_mailAddress  \"player@game.example\"", output);
			Assert.DoesNotContain("Exception:", output);
		}

		// A player registered from the title registers a game account in the account settings (a taken address first,
		// then its own) and changes its password (a wrong current one first); a second host logs in with it.
		[Fact]
		public void AccountRegisteredInTheSettingsLogsInOnASecondHost()
		{
			const string A = "StatusController/m_AdvancedView/";
			const string Edit = A + "m_advancedEditView/";
			const string Question = A + "m_advancedQuestionView/";
			const string Change = A + "m_advancedChangeView/";
			const string Unit = "BattleController/View3D/Unit:";
			const string Story = "m_EpisodeControllerPrefab(Clone)/StoryView/EpisodeSceneStoryPlayer";
			string[] settings = { "tap " + Top + "m_setting", "wait 1.5", "tap StatusController/m_SettingView/AdvancedButton", "wait 1.5" };
			using var server = new GameServer.Server();
			var log = new List<string>();
			server.Log = line => { lock (log) log.Add(line); };
			server.Start();
			string first = Start(new[] { "wait 3", "tap StartButton", "wait 2", "type Sora", "tap NameInputButton", "wait 0.5", "tap RegisterButton", "wait 14",
				"drag " + Unit + "1-0:クレア " + Unit + "2-3:スライム", "wait 33", "tap " + Story, "wait 2", "tap " + Story, "wait 6",
				"drag " + Unit + "1-0:クレア " + Unit + "2-3:スライム", "wait 0.5", "drag " + Unit + "1-1:ミル " + Unit + "2-4:ウィスプ", "wait 0.5",
				"drag " + Unit + "1-2:ロゼ " + Unit + "2-5:スライム", "wait 14", "tap " + Story, "wait 1", "tap " + Story, "wait 1", "tap " + Story, "wait 6",
				"tap StatusButton", "wait 4" }.Concat(settings).Concat(new[] {
				"tap " + A + "m_advancedNoneView/RegistButton", "wait 0.5", "type player@game.example", "tap " + Edit + "m_mailAddress",
				"type sora1234", "tap " + Edit + "m_password", "type sora1234", "tap " + Edit + "m_passwordConf", "tap " + Edit + "m_nextButton", "wait 0.5",
				"tap " + Question + "m_question", "wait 0.5", "tap " + Question + "m_secretQuestionView/Question1",
				"type tama", "tap " + Question + "m_answer", "tap " + Question + "m_nextButton", "wait 0.5", "screen",
				"tap " + Question + "m_advancedConfView/RegistButton", "wait 1", "screen", "tap ButtonOk", "wait 0.5",
				"type sora@game.example", "tap " + Edit + "m_mailAddress", "tap " + Edit + "m_nextButton", "wait 0.5", "tap " + Question + "m_nextButton", "wait 0.5",
				"tap " + Question + "m_advancedConfView/RegistButton", "wait 1", "screen", "tap ButtonOk" }).Concat(settings).Concat(new[] { "screen",
				"tap " + A + "m_advancedAlreadyView/ChangePasswordButton", "wait 0.5", "type wrong1", "tap " + Change + "m_password",
				"type sora5678", "tap " + Change + "m_newPassword", "type sora5678", "tap " + Change + "m_passwordConf", "tap " + Change + "m_submitButton", "wait 1", "screen",
				"tap ButtonOk", "type sora1234", "tap " + Change + "m_password", "tap " + Change + "m_submitButton", "wait 1", "screen", "tap ButtonOk", "wait 1", "quit" }), server.BaseUrl);
			string second = Start(new[] { "wait 3" }.Concat(LogInToFarm.Select(c => c.Replace("player@game.example", "sora@game.example").Replace("tallafen", "sora5678")))
				.Concat(new[] { "tap StatusButton", "wait 4", "screen", "quit" }), server.BaseUrl);
			string[] screens = first.Split("> screen");
			string requests = string.Join("\n", log);

			// the confirmation shows what was entered; the taken address: the server's message, back to the edit view
			Assert.Contains(Question + "m_advancedConfView/m_password  \"********\"", screens[1]);
			Assert.Contains(Question + "m_advancedConfView/m_question  \"生まれた町の名前は？\"", screens[1]);
			Assert.Equal(2, requests.Split("POST /ajax/advanced/create-game-account 200").Length - 1);
			Assert.Contains("Desc  \"このメールアドレスは既に登録されています。\"", screens[2]);
			Assert.Contains("Desc  \"登録完了しました\"", screens[3]);
			// opened again: ALREADY with the address; the password change refused with a wrong current one, then made
			Assert.Contains(A + "m_advancedAlreadyView/m_mailAddress  \"sora@game.example\"", screens[4]);
			Assert.Equal(2, requests.Split("POST /ajax/advanced/change-password 200").Length - 1);
			Assert.Contains("Desc  \"パスワードが正しくありません。\"", screens[5]);
			Assert.Contains("Desc  \"パスワードを変更しました\"", screens[6]);
			// each view tapped was open; no exception
			Assert.DoesNotContain("no active object", first.Substring(first.IndexOf("> tap StatusButton")));
			Assert.DoesNotContain("Exception:", first);
			// the second host logs in with the address and the new password, as that player
			Assert.Contains("POST /ajax/advanced/auth-game 200", requests);
			Assert.Contains("m_myStatus/m_myName  \"Sora\"", second);
			Assert.DoesNotContain("Exception:", second);
		}

		// The cache cleared (the settings' own button), the game starts again from the title and reads the player back from the server.
		private static readonly string[] NewStart =
		{
			"tap StatusController/m_SettingView/CacheClearButton", "wait 0.5", "tap ButtonYes", "wait 6",
			"tap StartButton", "wait 12", "tap StatusButton", "wait 4",
		};

		[Fact]
		public void ChatStampChangedAndReadBackAfterANewStart()
		{
			const string Chat = MyStatus + "m_chatSelectView/m_chats1/Text";
			string[] open = { "tap " + Top + "m_myStatus", "wait 1",
				"tap " + MyStatus + "m_topView/Frame/ChatSettingButton", "wait 0.5", "tap " + MyStatus + "m_chatSelectView/m_chats1", "wait 0.5" };
			string output = Status(open.Concat(new[] {
				"tap " + MyStatus + "m_chatChangeView/m_nextButton", "tap " + MyStatus + "m_chatChangeView/m_lineBox/m_linePrefab(Clone)",
				"tap " + MyStatus + "m_chatChangeView/m_submitButton", "wait 1", "screen",
				"tap UiController/UiMainView/TopOrigin/UiHeader/BackButton", "wait 1", "tap UiController/UiMainView/TopOrigin/UiHeader/BackButton", "wait 1",
				"tap " + Top + "m_setting", "wait 1.5" }).Concat(NewStart).Concat(open).ToArray());
			string[] screens = output.Split("> screen");

			// the second stamp ("ありがとう！", balloon 2 of 3) takes the next balloon and the first line, which the server keeps
			Assert.Contains("POST /ajax/chat/update 200", screens[0]);
			Assert.Contains(Chat + "  \"よろしく！\"", screens[1]);
			// after the new start, chat/status gives it back: its text, and the last balloon (no next button)
			Assert.Contains("POST /ajax/chat/status 200", output.Substring(output.IndexOf("> tap StartButton")));
			Assert.Contains(Chat + "  \"よろしく！\"", screens[2]);
			Assert.Contains(MyStatus + "m_chatChangeView/m_selectLine  \"よろしく！\"", screens[2]);
			Assert.Contains(MyStatus + "m_chatChangeView/m_prevButton\n", screens[2]);
			Assert.DoesNotContain(MyStatus + "m_chatChangeView/m_nextButton", screens[2]);
			Assert.DoesNotContain("Exception:", output);
		}

		[Fact]
		public void SettingsSwitchesAndPurchasePasswordAreKeptOverANewStart()
		{
			const string S = "StatusController/m_SettingView/";
			const string Edit = S + "m_goldPassEditView/";
			const string Change = S + "m_goldPassChangeView/";
			string[] drags = { "drag " + S + "m_stopperBox/m_button " + S + "m_stopperBox/m_button", "drag " + S + "m_goldPassBox/m_button " + S + "m_goldPassBox/m_button", "wait 1" };
			string output = Status(new[] { "tap " + Top + "m_setting", "wait 1.5",
				"drag " + S + "m_farmNightNoticeBox/m_button " + S + "m_farmNightNoticeBox/m_button", "wait 1", "screen", "tap ButtonOk" }
				.Concat(drags).Concat(new[] {
				"type 1234", "tap " + Edit + "m_password", "type 1234", "tap " + Edit + "m_passwordConf", "tap " + Edit + "m_submitButton", "wait 1", "screen",
				"tap ButtonOk", "wait 1",
				"tap " + S + "m_goldPassBox/m_resetButton", "wait 0.5", "type 9999", "tap " + Change + "m_password",
				"type 5678", "tap " + Change + "m_newPassword", "type 5678", "tap " + Change + "m_passwordConf", "tap " + Change + "m_submitButton", "wait 1", "screen",
				"tap ButtonOk", "type 1234", "tap " + Change + "m_password", "tap " + Change + "m_submitButton", "wait 1", "screen",
				"tap ButtonOk", "wait 0.5" }).Concat(NewStart).Append("tap " + Top + "m_setting").Append("wait 1.5").Concat(drags).ToArray());
			string[] screens = output.Split("> screen");
			string restarted = output.Substring(output.IndexOf("> tap StartButton"));

			// a switch dragged to on is sent (the night notice: the game's note on farm notices)
			Assert.Contains("POST /ajax/usersetting/replace 200", screens[0]);
			Assert.Contains("PopupDialog(Clone)/m_popup/Desc  \"ゴーレムが収穫できるようになったら通知でお知らせします。\"", screens[1]);
			// the stopper; the purchase password, registered first, then the switch sent
			Assert.Contains("POST /ajax/usersetting/replace 200", screens[1]);
			Assert.Contains("POST /ajax/usersetting/password 200", screens[1]);
			Assert.Contains("POST /ajax/usersetting/createpassword 200", screens[1]);
			Assert.Contains(Edit + "m_passwordConf  \"****\"", screens[2]);
			Assert.Contains("PopupDialog(Clone)/m_popup/Desc  \"パスワードを登録しました\"", screens[2]);
			Assert.Contains("POST /ajax/usersetting/replace 200", screens[2]);
			// its change: a wrong current password refused by the server, then the right one
			Assert.Contains("POST /ajax/usersetting/updatepassword 200", screens[2]);
			Assert.Contains("PopupDialog(Clone)/m_popup/Desc  \"パスワードが正しくありません。\"", screens[3]);
			Assert.Contains("PopupDialog(Clone)/m_popup/Desc  \"パスワードを変更しました\"", screens[4]);
			// after the new start the settings are read back: the same switches dropped on on send nothing
			Assert.Contains("POST /ajax/usersetting/my 200", restarted);
			Assert.DoesNotContain("POST /ajax/usersetting/", restarted.Replace("POST /ajax/usersetting/my 200", ""));
			Assert.DoesNotContain("Exception:", output);
		}
	}
}
