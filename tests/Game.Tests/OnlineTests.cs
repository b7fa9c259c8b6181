/*
 * Runs the game's connection layer against a local HTTP server in both online and offline
 * settings. Serve starts the server, records each request in received and points
 * ConnectionController's static settings at it. An optional check may answer a request first, and
 * a null from it falls through to Answer, which runs the action through MockServer and serializes
 * the outcome. Dispose puts the offline settings and the mock worker back, since those statics
 * would otherwise carry into later tests. The tests read received to see which actions were sent
 * and in what order.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.xml;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Online mode: the start's settings route actions to the HTTP workers, which reach the stand-in
	/// server on loopback; its answer runs the game's own MockServer dispatch, as the game's server would.
	/// </summary>
	public class OnlineTests : EngineFixture, IDisposable
	{
		/// <summary>
		/// The lambda in Serve appends every request here, so index 0 is the first action the game
		/// sent. A second Serve in the same test keeps appending to this list.
		/// </summary>
		readonly List<LocalGameServer.Request> received = new List<LocalGameServer.Request>();

		/// <summary>
		/// Starts the stand-in server at a free loopback port and points the start's server worker at it.
		/// </summary>
		LocalGameServer Serve(string settings, WorkerTypes worker, Func<LocalGameServer.Request, string> check = null)
		{
			var go = new GameObject("GameServer");
			// This keeps the server alive through the scene loads the boot performs.
			UnityEngine.Object.DontDestroyOnLoad(go);
			LocalGameServer server = go.AddComponent<LocalGameServer>();
			// The check's answer is used when it is not null. Otherwise Answer replies: for
			// example, the signed test returns null for BuyCard, so MockServer runs the purchase.
			server.answer = r => { received.Add(r); return (check == null ? null : check(r)) ?? Answer(r.Action, r.Data); };
			server.Listen();
			ConnectionController.Settings = settings;
			ConnectionController.ServerWorker = new WorkerSettings { name = "Server", type = worker, address = server.Address, requestFormat = FormatTypes.Json };
			return server;
		}

		/// <summary>
		/// The server's answer: the action run through MockServer, its result as JSON (a text result,
		/// such as static data's XML, as it is), its error as a ServerActionResult.
		/// </summary>
		static string Answer(string action, string data)
		{
			// Enum.Parse throws when the action name matches no ServerActionTypes member.
			var type = (ServerActionTypes)Enum.Parse(typeof(ServerActionTypes), action);
			object result = null;
			Exception error = null;
			// The result is read right after StartProcessing returns, so this expects Done to be
			// raised during that call. If it is not, result stays null.
			MockServer.DoneHandler done = (id, r, e) => { result = r; error = e; };
			MockServer.Instance.Done += done;
			MockServer.Instance.StartProcessing("online", type, data);
			MockServer.Instance.Done -= done;
			if (error != null)
			{
				// A ServerActionException keeps its own id, and any other exception is reported
				// with id 500.
				result = new ServerActionResult { Type = type, Error = new ServerError { Id = error is ServerActionException ? ((ServerActionException)error).Id : 500, Message = error.Message } };
			}
			// A string result, such as static data's XML, is sent unchanged. Anything else is
			// serialized to JSON.
			return result as string ?? SerializeUtility.Obj2JsonStr(result);
		}

		static ITransaction Run(ITransaction t)
		{
			// Engine frames are pumped, up to 2000, while the worker's request and reply are in
			// flight.
			Assert.True(Engine.RunUntil(() => t.IsDone, 2000), "the transaction did not end");
			return t;
		}

		void IDisposable.Dispose()
		{
			ConnectionController.Settings = ConnectionController.OFFLINE_SETTINGS;
			ConnectionController.ServerWorker = new WorkerSettings { name = "Server", type = WorkerTypes.Mock, address = "serverAddress", requestFormat = FormatTypes.Json };
			Dispose();
		}

		[Fact]
		public void OnlineTheStartLogsInLoadsTheProfileAndBuysACardThroughTheServer()
		{
			Serve(ConnectionController.ONLINE_SETTINGS, WorkerTypes.HTTP);
			StartTests.Boot();

			Assert.False(TransactionManager.Instance.IsOffline);
			Assert.Null(SyncManager.Instance);
			Assert.Equal("Login", received[0].Action);
			Assert.Contains(received, r => r.Action == "GetProfile");
			Assert.NotEmpty(ProfileManager.Instance.Profile.CurrentCollection);

			ITransaction bought = Run(ProfileManager.Instance.BuyCard(ProfileManager.Instance.Profile.GeneralShop["Stone_tower"]));

			Assert.Null(bought.Error);
			string id = ((ReturnActionResult)bought.GetResult()).Return;
			Assert.Equal(150, ProfileManager.Instance.Profile.Silver);
			Assert.Equal("BuyCard", received[received.Count - 1].Action);

			// After a reset and a new server, the second boot loads the profile again, and the
			// card id returned by the purchase must be in it.
			Engine.Reset();
			Serve(ConnectionController.ONLINE_SETTINGS, WorkerTypes.HTTP);
			StartTests.Boot();
			Assert.Equal(150, ProfileManager.Instance.Profile.Silver);
			Assert.True(ProfileManager.Instance.Profile.CurrentCollection.ContainsKey(id));
		}

		[Fact]
		public void TheSignedWorkerHashesEachRequestWithTheKeyAndTheSessionAndTheServerRefusesAWrongHash()
		{
			string session = string.Empty;
			LocalGameServer server = Serve(ConnectionController.ONLINE_SETTINGS, WorkerTypes.SignedHTTP, r =>
			{
				// This recomputes the expected hash: MD5 of the request data, the signing key and
				// the current session. Session is empty until Login answers, so the login request
				// is checked with no session.
				if (r.Query["hash"] != SerializeUtility.GetMd5Hash(r.Data + "YOUR_SIGNING_KEY" + session))
				{
					return SerializeUtility.Obj2JsonStr(new ServerActionResult { Error = new ServerError { Id = 403, Message = "Bad hash" } });
				}
				if (r.Action == "Login")
				{
					string answer = Answer(r.Action, r.Data);
					// The session returned by Login is kept so that later requests are checked
					// against it.
					session = SerializeUtility.JsonStr2Obj<ReturnActionResult>(answer).Return;
					return answer;
				}
				return null;
			});
			StartTests.Boot();
			ITransaction bought = Run(ProfileManager.Instance.BuyCard(ProfileManager.Instance.Profile.GeneralShop["Stone_tower"]));
			Assert.Null(bought.Error);
			Assert.Equal(150, ProfileManager.Instance.Profile.Silver);
			Assert.False(string.IsNullOrEmpty(session));
			Assert.Equal(session, ProfileManager.SessionKey);

			var form = new WWWForm();
			form.AddField("data", received[received.Count - 1].Data);
			// The last real request's data is posted with a wrong hash straight to the server,
			// bypassing the worker. The unchanged silver afterwards shows the refused request
			// never ran.
			var forged = new WWW(server.Address + "?at=BuyCard&hash=0123", form);
			Assert.True(Engine.RunUntil(() => forged.isDone, 200));
			Assert.Equal(403, SerializeUtility.JsonStr2Obj<ServerActionResult>(forged.text).Error.Id);
			Assert.Equal(150, ProfileManager.Instance.Profile.Silver);
		}

		[Fact]
		public void OfflineTheSyncManagerLogsInToTheServerAndOnItsErrorAnswerStaysLoggedOutAndTriesAgain()
		{
			Serve(ConnectionController.OFFLINE_SETTINGS, WorkerTypes.HTTP);
			StartTests.Boot();
			Assert.True(TransactionManager.Instance.IsOffline);
			Assert.DoesNotContain(received, r => r.Action == "Login");
			var errors = new List<Exception>();
			ProfileManager.Instance.TransactionError += t => errors.Add(t.Error);

			// No check is given, so OfflineLogin goes through Answer, and its error answer reaches
			// TransactionError carrying the 404 asserted below.
			Assert.True(Engine.RunUntil(() => errors.Count == 1, 2000), "no offline login");

			Assert.Equal("OfflineLogin", received[0].Action);
			Assert.Equal(404, Assert.IsType<ServerActionException>(errors[0]).Id);
			Assert.False(SyncManager.Instance.IsLogin);
			Assert.True(Engine.RunUntil(() => received.Count == 2, 2000), "no second try");
			Assert.Equal("OfflineLogin", received[1].Action);
		}

		[Fact]
		public void OfflineALoginInSyncWithTheServerSendsTheWholeProfileAsJsonButItsFriends()
		{
			string sync = null;
			Serve(ConnectionController.OFFLINE_SETTINGS, WorkerTypes.HTTP, r =>
			{
				if (r.Action == "OfflineLogin")
					return SerializeUtility.Obj2JsonStr(new OfflineLoginActionResult { Type = ServerActionTypes.OfflineLogin, Return = new LoginReturn { Session = "s1", Level = 1 } });
				sync = r.Data;
				return SerializeUtility.Obj2JsonStr(new ServerActionResult { Type = ServerActionTypes.Sync });
			});
			StartTests.Boot();
			Assert.True(Engine.RunUntil(() => sync != null, 2000), "no sync");
			Assert.True(SyncManager.Instance.IsLogin);
			// The request data is JSON whose param field holds the profile as a JSON string, hence
			// the second parse.
			var profile = Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.Linq.JObject.Parse(sync)["param"].ToString());
			Assert.Equal(ProfileManager.Instance.Profile.Silver, (int)profile["Silver"]);
			Assert.Equal(ProfileManager.Instance.Profile.CurrentCollection.Count, ((Newtonsoft.Json.Linq.JContainer)profile["CurrentCollection"]).Count);
			Assert.Null(profile["Friends"]);
		}
	}
}
