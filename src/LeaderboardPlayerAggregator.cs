using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class LeaderboardPlayerAggregator
{
    [SerializeField] private string leaderboardId;
    [SerializeField] private Direction direction;
    [SerializeField] private bool centered;
    /// <summary>
    /// The number of pages still allowed, counting the first. A value of 3 fetches at most three
    /// pages.
    /// </summary>
    [SerializeField] private int iterationsToGo = 5;
    [SerializeField] private bool isCompleted = false;

    private bool waitingForNextIteration = false;
    private bool waitingForScores;
    private float timeUntilNextIteration = 0;

    /// <summary>
    /// A null token means no page has arrived yet, so Tick calls GetBase again, for example after a
    /// failed first request.
    /// </summary>
    [NonSerialized] private ScorePageToken lastToken;

    private static readonly float timeBetweenIterations = 0.1f;
    private static readonly float timeBetweenIterationsOnError = 10f;

    public enum Direction
    {
        Prev,
        Next,
    }

    public bool IsCompleted => isCompleted;





    public void GetScores(string leaderboardId, bool centered, int iterations, Direction dir)
    {
        this.leaderboardId = leaderboardId;
        this.centered = centered;
        iterationsToGo = iterations;
        direction = dir;
        GetBase();
    }

    public void Tick(float deltaTime)
    {
        if (waitingForNextIteration && !waitingForScores)
        {
            timeUntilNextIteration -= deltaTime;
            // Example: starting at 0.1 and ticking by 0.016, the seventh tick reaches -0.012 and
            // sends the request.
            if (timeUntilNextIteration < 0)
            {
                if (lastToken == null)
                    GetBase();
                else
                    GetMore();
            }
        }
    }

    private void GetBase()
    {
        waitingForScores = true;

        if (centered)
            GameServices.GetCenteredScores(leaderboardId, ScoresReceived);
        else
            GameServices.GetTopScores(leaderboardId, ScoresReceived);
    }

    private void GetMore()
    {
        waitingForScores = true;

        GameServices.GetMoreScores(lastToken, ScoresReceived);
    }

    private void ScoresReceived(LeaderboardScoreData leaderboardScoreData)
    {
        waitingForScores = false;

        if (leaderboardScoreData.Valid)
        {
            if (direction == Direction.Prev)
            {
                // Earlier pages are inserted at the front, so rawScores keeps leaderboard order
                // when paging backward.
                rawScores.InsertRange(0, leaderboardScoreData.Scores);
                lastToken = leaderboardScoreData.PrevPageToken;
            }
            else
            {
                rawScores.AddRange(leaderboardScoreData.Scores);
                lastToken = leaderboardScoreData.NextPageToken;
            }

            // An invalid response does not use up an iteration; it retries after 10 seconds with
            // no limit. A page with no further page token is the last one.
            iterationsToGo--;
            // Example: with iterations 3, the count goes 2, 1, 0 over three valid pages, and the
            // third page ends the run.
            if (iterationsToGo > 0 && lastToken != null)
            {
                waitingForNextIteration = true;
                timeUntilNextIteration = timeBetweenIterations;
            }
            else
            {
                LastIterationReceived();
            }
        }
        else
        {
            waitingForNextIteration = true;
            timeUntilNextIteration = timeBetweenIterationsOnError;
        }
    }

    private System.Collections.Generic.List<IScore> rawScores = new System.Collections.Generic.List<IScore>();
    public System.Collections.Generic.List<GameServicesScore> scores = new System.Collections.Generic.List<GameServicesScore>();

    private void LastIterationReceived()
    {
        waitingForNextIteration = false;

        ConvertScores();

        // The ids come from rawScores, and scores was just built from rawScores in the same order.
        GameServices.GetUserData(rawScores.Select(s => s.userID).ToArray(), UserDataReceived);
    }

    private void UserDataReceived(IUserProfile[] userProfiles)
    {
        for (int i = 0; i < scores.Count; i++)
        {
            var score = scores[i];

            // This is a linear search that skips null entries; a score whose player has no profile
            // is removed.
            var profile = Array.Find(userProfiles, u => u != null && u.id == score.userId);
            if (profile != null)
            {
                score.profile = ConvertProfile(profile);
            }
            else
            {
                scores.RemoveAt(i);
                // Stepping back makes the next pass check the element that shifted into index i.
                i--;
            }
        }

        isCompleted = true;
    }

    private void ConvertScores()
    {
        scores = new System.Collections.Generic.List<GameServicesScore>(rawScores.Count);
        foreach(var rawScore in rawScores)
        {
            scores.Add(new GameServicesScore(rawScore));
        }
    }

    private GameServicesUserProfile ConvertProfile(IUserProfile profile)
    {
        // The avatar URL is left null.
        return new GameServicesUserProfile(profile.userName, profile.id, null);
    }

    private string GetTag()
    {
        return "[LeaderboardPlayerAggregator] (" + leaderboardId + ") ";
    }
}

#region Data Containers

public class LeaderboardScoreData
{
    public IScore[] Scores;
    public bool Valid;
    public ScorePageToken NextPageToken;
    public ScorePageToken PrevPageToken;
    public IScore PlayerScore;
    public string Id;
    public string Status;

    public LeaderboardScoreData(string id)
    {
    }
}

public class ScorePageToken
{
    public string LeaderboardId;
}

#endregion
