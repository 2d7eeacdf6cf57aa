using System.Collections;
using Tallafen;
using Tallafen.Common;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The shared parts every screen rests on, run in this process on the engine stand-in's frame loop.
	public class CoreTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance of the class for every test, so each test gets its own
		/// server and its own data folder.
		/// </summary>
		private readonly GameServer.Server m_Server = new GameServer.Server();

		public CoreTests()
		{
			// The server is started first because the next line reads its BaseUrl into
			// GAME_SERVER; both variables are set for the whole process before Engine.Reset runs.
			m_Server.Start();
			Environment.SetEnvironmentVariable("GAME_SERVER", m_Server.BaseUrl);
			// A Guid in the "N" format (32 hex digits, no dashes) makes the folder name unique, so
			// no test reads data saved by another.
			Environment.SetEnvironmentVariable("GAME_DATA", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
			Engine.Reset();
		}

		public void Dispose()
		{
			Engine.Reset();
			m_Server.Dispose();
		}

		private static void StepUntil(Func<bool> done)
		{
			// Gives up after 1000 frames even if done never turns true: about 33 s of game time
			// (1000 × 1/30) and at least 10 s of real time from the sleeps, after which the
			// caller's later checks fail instead of the test hanging. The sleep gives the server
			// real time to answer between frames.
			for (int frame = 0; frame < 1000 && !done(); frame++)
			{
				Engine.Step(1f / 30f);
				Thread.Sleep(10);
			}
		}

		public class Receiver : MonoBehaviour
		{
			public int touches;
			public void Touched() { touches++; }
		}

		public class Driver : MonoBehaviour
		{
			public EventDispatcher dispatcher;
			public bool took;
			/// <summary>
			/// Update runs once per Engine.Step; the |= keeps took true once any frame's
			/// DispatchEvent has returned true, which is why the test clears it by hand before the
			/// second tap.
			/// </summary>
			void Update() { took |= dispatcher.DispatchEvent(); }
		}

		[Fact]
		public void EventDispatcherSendsATapToTheTouchedButtonUnlessItIsDisabled()
		{
			var driver = new GameObject("Camera").AddComponent<Driver>();
			driver.gameObject.AddComponent<Camera>();
			driver.dispatcher = driver.gameObject.AddComponent<EventDispatcher>();
			var receiver = new GameObject("Receiver").AddComponent<Receiver>();
			var button = new GameObject("Button");
			button.AddComponent<BoxCollider>();
			// The handler knows the receiver only by object and method name (fn), so a tap
			// reaching Touched shows up as a rise in touches.
			var handler = button.AddComponent<Tallafen.Common.EventHandler>();
			handler.controller = receiver.gameObject;
			handler.fn = "Touched";

			// Press and release each get a step of their own, so the touch down and the touch up
			// fall in different frames.
			Engine.Press(button);
			Engine.Step(0.1f);
			Engine.Release();
			Engine.Step(0.1f);
			Assert.True(driver.took);
			Assert.Equal(1, receiver.touches);

			driver.took = false;
			// After SetEnable(false), the same tap must be taken by nothing: took stays false and
			// touches stays at 1.
			driver.dispatcher.SetEnable(false);
			Engine.Press(button);
			Engine.Step(0.1f);
			Engine.Release();
			Engine.Step(0.1f);
			Assert.False(driver.took);
			Assert.Equal(1, receiver.touches);
		}

		public class Owner : MonoBehaviour { public List<string> log = new List<string>(); }
		/// <summary>
		/// Each state writes to the log of the owner passed to AddState, so the log records the
		/// order of enters and exits.
		/// </summary>
		public class StateA : State<Owner> { public override void OnEnter() { Owner.log.Add("enter A"); } public override void OnExit() { Owner.log.Add("exit A"); } }
		public class StateB : State<Owner> { public override void OnEnter() { Owner.log.Add("enter B"); } public override void OnExit() { Owner.log.Add("exit B"); } }

		[Fact]
		public void StateManagerLeavesTheCurrentStateBeforeEnteringTheNextInTheOrderAdded()
		{
			var owner = new GameObject("Owner").AddComponent<Owner>();
			var states = new StateManager<int, Owner>();
			states.AddState(1, typeof(StateA), owner);
			states.AddState(2, typeof(StateB), owner);

			// Before any Change, Next gives 1, the first number added; at the last state (checked
			// at the end) it gives 2 again rather than going back to 1.
			Assert.Equal(1, states.Next());
			states.Change(states.Next());
			states.Change(states.Next());

			// Changing to 1 only enters A; changing to 2 exits A before entering B.
			Assert.Equal(new[] { "enter A", "exit A", "enter B" }, owner.log);
			Assert.Equal(2, states.CurrentStateNo);
			Assert.Equal(2, states.Next());
		}

		[Fact]
		public void RequestsCarryThePlayersCookieAndServerErrorsReachTheJsonCallback()
		{
			JSONObject before = null, registered = null, my = null;
			// No cookie has been set yet, so the server answers with no player under "my".
			HTTP.AjaxRequest("user/my", null, json => before = json, failed => throw new Exception(failed.error));
			StepUntil(() => before != null);
			Assert.Null(before.GetField("my"));

			// Registering sets the player cookie, and the next user/my request must carry it for
			// the registered name to come back under my.nm.
			HTTP.AjaxRequest("user/register", new Hashtable { { "name", "Mika" } }, json => registered = json);
			StepUntil(() => registered != null);
			HTTP.AjaxRequest("user/my", null, json => my = json);
			StepUntil(() => my != null);
			Assert.Equal("Mika", my.GetField("my").GetField("nm").str);

			JSONObject refused = null;
			// The server refuses an empty name, and the refusal arrives in the JSON callback as an
			// "error" field; the failed callback throws, so it must not be the one called.
			HTTP.AjaxRequest("user/register", new Hashtable { { "name", "" } }, json => refused = json, failed => throw new Exception(failed.error));
			StepUntil(() => refused != null);
			Assert.NotNull(refused.GetField("error"));
		}

		[Fact]
		public void CookiesGoOnlyToTheHostAndPathTheyWereSetForUntilTheyExpire()
		{
			// The cookie jar is static and shared across tests, so it is emptied first.
			TallafenCookie.Cookie.Clear();
			TallafenCookie.SetCookieString("tallafenpt=7; path=/", "http://www.game.example/ajax/user/register");
			// Its expiry has already passed, so it is never sent.
			TallafenCookie.SetCookieString("old=1; path=/; expires=2000-01-01", "http://www.game.example/ajax/user/register");
			// With no path given, the cookie's path is the request's directory, /ajax/quest, as in
			// RFC 6265, so it is not sent to /ajax/user/my.
			TallafenCookie.SetCookieString("deep=2", "http://www.game.example/ajax/quest/stage-list");

			// The https request still gets the cookie set over http, since none was marked Secure,
			// and the extra token value is appended with | encoded as %7c.
			Assert.Equal("tallafenpt=7; token=a%7cb", TallafenCookie.GetCookieString("https://www.game.example/ajax/user/my",
				new Dictionary<string, string> { { "token", "a|b" } }));
			// Another host under the same domain gets no cookies, and the result is an empty
			// string, not null.
			Assert.Equal("", TallafenCookie.GetCookieString("http://img.game.example/img/a.png", null));
		}

		[Fact]
		public void EpisodeTextRevealsCharactersWithTheNamesFilledInAndItsTagsClosed()
		{
			// username is set before BuildMessage, which fills the name into the username tag.
			var message = new Tallafen.Episode.StoryMessage("<color value=\"#ffffffff\"><username/>、ようこそ<br/>ここへ</color>");
			message.username = "Mika";
			message.BuildMessage();

			Assert.Equal(15, message.GetLength());
			// The first three visible characters are the opening bracket and two letters of the
			// name. The outer color tag is rewritten as <color=…>, and both color tags around the
			// cut are closed after it, so the partial text is still valid markup.
			Assert.Equal("<color=#ffffffff><color=#33bbffff>【Mi</color></color>", message.GetMessage(0, 3));
		}

		[Fact]
		public void AnUnreachableServerGoesToTheFailedCallback()
		{
			// Points GAME_SERVER at a port from FreePort on which no server was started; the
			// constructor sets it again for the next test.
			Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:" + GameServer.Server.FreePort());
			RequestError error = null;
			bool answered = false;
			HTTP.AjaxRequest("user/my", null, json => answered = true, failed => error = failed);
			StepUntil(() => error != null);

			// Only the failed callback runs, and its error still names the requested ajax path.
			Assert.False(answered);
			Assert.EndsWith("ajax/user/my", error.url);
		}
	}
}
