using System;
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
using ClientSDK.Utils;

namespace ClientSDK.Renrevel
{
	// Service client that handles ladder requests
	public class LaddersClient<TServerMessage, TAccount> : BaseClient<TServerMessage, TAccount>
		where TServerMessage : class
		where TAccount : class
	{
		// Ctor
		public LaddersClient(WWWConnection<TServerMessage, TAccount> connection)
			: base(connection)
		{
		}

		// Request for creating a match request
		public class CreateMatchRequest
		{
			// The ladder being used for the match
			public string LadderName;

			// Options for the created match
			public MatchOptions Options;
		}

		// Request for reporting a match result
		public class MatchResultRequest
		{
			// The ladder being used for the match
			public string LadderName;

			// The match in concern
			public string MatchId;

			// The winning account
			public string WinnerAccountId;

			// The losing account
			public string LoserAccountId;

			// Optional match data
			public Dictionary<string, object> Data;
		}

		// The options for the match
		public class MatchOptions
		{
			// If this match is passive
			public bool PassiveMatch;

			// The match options
			public Dictionary<string, object> Data;
		}

		// Response from the create match command
		public class CreateMatchResponse
		{
			// The match data
			public Match Match;
		}

		// Response from reporting a match
		public class MatchResultResponse
		{
			// The match result data
			public MatchResult MatchResult;
		}

		// Response from getting a list of rankings
		public class RankingResponse
		{
			// The timestamp the rankings were updated
			public UnixTimestamp RankingTimestamp;

			// The next timestamp for the next ranking update
			public UnixTimestamp NextRankingTimestamp;

			// The list of player responses
			public RankedPlayer[] Players;
		}
		// Match object
		public class Match
		{
			// The match id
			[JsonName("_id", JsonNameAttribute.ReadWriteMode.ReadWrite)]
			public string Id;

			// If this match is awaiting another for the pairing
			public bool AwaitingMatch;

			// Player 1
			public MatchPlayer Player1;

			// Player 2
			public MatchPlayer Player2;

			// The match data
			public Dictionary<string, object> Data;

			// If this match was just created
			public bool NewlyCreated;
		}

		// Match Player
		public class MatchPlayer
		{
			// The match player id
			[JsonName("_id", JsonNameAttribute.ReadWriteMode.ReadWrite)]
			public string Id;

			// The rating of the player
			public int Rating;
		}

		// Representation of a player in the leaderboard
		public class RankedPlayer
		{
			// The account id
			public string AccountId;

			// The accounts name
			public string Name;

			// The placing
			public int Rank;

			// The previous rank
			public int PreviousRank;

			// The current rating
			public int Rating;

			// The number of wins
			public int Wins;

			// The number of losses
			public int Losses;
		}

		// Result of a match
		public class MatchResult
		{
			// The match result id 
			[JsonName("_id", JsonNameAttribute.ReadWriteMode.ReadWrite)]
			public string Id;

			// The account id of the winner
			public string WinnerAccountId;

			// The winner rating delta
			public int WinnerRatingDelta;

			// The account id of the loser
			public string LoserAccountId;

			// The loser rating delta
			public int LoserRatingDelta;

			// Extra data
			public Dictionary<string, object> Data;
		}

		// Creates a match
		public IAsyncAPICall<TAccount, CreateMatchResponse> CreateMatch(
			CreateMatchRequest request,
			string sessionId,
			Action<CreateMatchResponse> callback,
			Action<APIError> errorCallback)
		{
			// Make the call
			return Connection.UploadObject<CreateMatchResponse>(
				"ladders/matches",
				"POST",
				sessionId,
				request,
				callback,
				errorCallback,
				OnCreateMatchComplete);
		}

		// Report a match result
		public IAsyncAPICall<TAccount, MatchResultResponse> ReportResults(
			MatchResultRequest request,
			string sessionId,
			Action<MatchResultResponse> callback,
			Action<APIError> errorCallback)
		{
			// Make the call
			return Connection.UploadObject<MatchResultResponse>(
				"ladders/match_results",
				"POST",
				sessionId,
				request,
				callback,
				errorCallback,
				OnReportResultsComplete);
		}

		// Gets the rankings from a ladder
		public IAsyncAPICall<TAccount, RankingResponse> GetRankings(
			string ladderName,
			string filter,
			string sessionId,
			Action<RankingResponse> callback,
			Action<APIError> errorCallback)
		{
			//  Create the params
			Dictionary<string, string> searchParams = new Dictionary<string, string>();
			// ladder_name is always sent, even when ladderName is null or empty.
			searchParams.Add("ladder_name", ladderName);
			// The filter is sent only when it is non-empty, so an empty string and null both leave
			// it out.
			if (!string.IsNullOrEmpty(filter))
			{
				searchParams.Add("filter", filter);
			}	

			// Make the call
			return Connection.GetObject<RankingResponse>(
				"ladders/rankings",
				searchParams,
				sessionId,
				callback,
				errorCallback,
				OnGetRankingsComplete);
		}

		// Functions that sub classes can override to implement
		// custom logic.
		virtual protected void OnCreateMatchComplete(CreateMatchResponse response, Dictionary<string, int> versions) { }
		/// <summary>
		/// Each hook is passed to the connection together with the callback for its request. The
		/// base versions do nothing.
		/// </summary>
		virtual protected void OnReportResultsComplete(MatchResultResponse response, Dictionary<string, int> versions) { }
		/// <summary>
		/// Subclasses receive the parsed response and the versions dictionary the connection hands
		/// over.
		/// </summary>
		virtual protected void OnGetRankingsComplete(RankingResponse response, Dictionary<string, int> versions) { }
	}
}
