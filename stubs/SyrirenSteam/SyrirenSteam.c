/*
 * SyrirenSteam.c -- STAND-IN for the studio's native Steam wrapper (SyrirenSteam.dll).
 *
 * This is NOT Steamworks and talks to nothing: no network, no files. It plays a local Steam
 * client so that SteamWorks.cs (001_C/src/Syriren/Syriren.Engine/Steam/, which P/Invokes
 * "SyrirenSteam.dll") runs on Linux:
 *   - Steam is running and Init succeeds.
 *   - The persona name is the user's login name ($USER, else getlogin(), else getpwuid()).
 *   - Achievements are kept in memory.
 *   - Leaderboards are found/created by name (FindLeaderboard binds the game's slot id to it).
 *     Every posted score is kept (the API has no upload method, so there is no keep-best rule).
 *     DownloadScores ranks the entries by score descending (ties: earlier post first), ranks
 *     1..n; only the Global fetch type is served. Every entry carries the persona name.
 *   - SteamWorks.cs declares a few functions whose managed wrappers nothing calls
 *     (SyrirenSteamUtils_GetAppID, SyrirenSteamStats_StatsReady,
 *     SyrirenSteamStat_GetAchievementName/Description, the SyrirenSteamCS_* Steam Cloud functions): they are not exported here, and .NET resolves an
 *     export only when it is first called.
 *   - Asynchronous Steam results (find leaderboard, download scores, request stats) complete
 *     immediately, so RunCallbacks has nothing to do.
 * State survives Shutdown/Init (like a Steam client that keeps running). Returned strings point
 * at memory that stays valid until the process ends. Meant for a single (game) thread.
 *
 * Built by SyrirenSteam.targets:
 *   gcc -shared -fPIC -O2 -o $(OutDir)libSyrirenSteam.dll.so SyrirenSteam.c
 * .NET on Linux probes libSyrirenSteam.dll.so for DllImport("SyrirenSteam.dll").
 *
 * Marshalling (see the DllImports in SteamWorks.cs):
 *   - `bool` with [return: MarshalAs(UnmanagedType.I1)] -> C `bool` (1 byte);
 *   - SyrirenSteamStats_SetAchievement has no MarshalAs -> 4-byte Win32 BOOL -> C `int`;
 *   - `string` params (CharSet.Auto or default) -> UTF-8 `const char *` on Linux, may be NULL;
 *   - IntPtr returns -> `const char *` read by Marshal.PtrToStringAnsi.
 *   On Linux x64/arm64 Cdecl and StdCall are the same convention.
 */

#include <stdbool.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <pwd.h>

#define EXPORT __attribute__((visibility("default")))

/* ------------------------------------------------------------------ client state */

static char s_persona[256];

static char *dup_str(const char *s)
{
    size_t n = strlen(s) + 1;
    char *d = (char *)malloc(n);
    if (d != NULL)
        memcpy(d, s, n);
    return d;
}

static const char *persona_name(void)
{
    if (s_persona[0] == '\0')
    {
        const char *name = getenv("USER");
        if (name == NULL || name[0] == '\0')
            name = getlogin();
        if (name == NULL || name[0] == '\0')
        {
            struct passwd *pw = getpwuid(getuid());
            name = (pw != NULL) ? pw->pw_name : NULL;
        }
        if (name == NULL || name[0] == '\0')
            name = "Player";
        strncpy(s_persona, name, sizeof(s_persona) - 1);
        s_persona[sizeof(s_persona) - 1] = '\0';
    }
    return s_persona;
}

/* ------------------------------------------------------------------ achievements */

typedef struct
{
    char *id;
    bool achieved;
} Achievement;

static Achievement *s_achievements;
static int s_achievementCount;
static int s_achievementCapacity;

/* Finds an achievement by id; with create, adds it (locked) when missing. */
static Achievement *find_achievement(const char *id, bool create)
{
    int i;
    if (id == NULL)
        return NULL;
    for (i = 0; i < s_achievementCount; i++)
        if (strcmp(s_achievements[i].id, id) == 0)
            return &s_achievements[i];
    if (!create)
        return NULL;
    if (s_achievementCount == s_achievementCapacity)
    {
        int cap = s_achievementCapacity ? s_achievementCapacity * 2 : 32;
        Achievement *grown = (Achievement *)realloc(s_achievements, (size_t)cap * sizeof(Achievement));
        if (grown == NULL)
            return NULL;
        s_achievements = grown;
        s_achievementCapacity = cap;
    }
    s_achievements[s_achievementCount].id = dup_str(id);
    if (s_achievements[s_achievementCount].id == NULL)
        return NULL;
    s_achievements[s_achievementCount].achieved = false;
    return &s_achievements[s_achievementCount++];
}

/* ------------------------------------------------------------------ leaderboards */

typedef struct
{
    char *name;
    int *scores;   /* kept sorted: score descending, equal scores in posting order */
    int count;
    int capacity;
} Board;

typedef struct
{
    int slot;      /* the game's i_leaderboardID */
    int board;     /* index in s_boards */
} SlotBinding;

typedef struct
{
    int score;
    int rank;
} DownloadedEntry;

static Board *s_boards;
static int s_boardCount;
static int s_boardCapacity;

static SlotBinding *s_slots;
static int s_slotCount;
static int s_slotCapacity;

static bool s_leaderboardsReady;

static DownloadedEntry *s_downloaded;
static int s_downloadedCount;
static int s_downloadedCapacity;

static int board_by_name(const char *name)
{
    int i;
    for (i = 0; i < s_boardCount; i++)
        if (strcmp(s_boards[i].name, name) == 0)
            return i;
    if (s_boardCount == s_boardCapacity)
    {
        int cap = s_boardCapacity ? s_boardCapacity * 2 : 8;
        Board *grown = (Board *)realloc(s_boards, (size_t)cap * sizeof(Board));
        if (grown == NULL)
            return -1;
        s_boards = grown;
        s_boardCapacity = cap;
    }
    s_boards[s_boardCount].name = dup_str(name);
    if (s_boards[s_boardCount].name == NULL)
        return -1;
    s_boards[s_boardCount].scores = NULL;
    s_boards[s_boardCount].count = 0;
    s_boards[s_boardCount].capacity = 0;
    return s_boardCount++;
}

static Board *board_for_slot(int slot)
{
    int i;
    for (i = 0; i < s_slotCount; i++)
        if (s_slots[i].slot == slot)
            return &s_boards[s_slots[i].board];
    return NULL;
}

static bool bind_slot(int slot, int board)
{
    int i;
    for (i = 0; i < s_slotCount; i++)
    {
        if (s_slots[i].slot == slot)
        {
            s_slots[i].board = board;
            return true;
        }
    }
    if (s_slotCount == s_slotCapacity)
    {
        int cap = s_slotCapacity ? s_slotCapacity * 2 : 8;
        SlotBinding *grown = (SlotBinding *)realloc(s_slots, (size_t)cap * sizeof(SlotBinding));
        if (grown == NULL)
            return false;
        s_slots = grown;
        s_slotCapacity = cap;
    }
    s_slots[s_slotCount].slot = slot;
    s_slots[s_slotCount].board = board;
    s_slotCount++;
    return true;
}

static void board_insert(Board *b, int score)
{
    int pos;
    if (b->count == b->capacity)
    {
        int cap = b->capacity ? b->capacity * 2 : 16;
        int *grown = (int *)realloc(b->scores, (size_t)cap * sizeof(int));
        if (grown == NULL)
            return;
        b->scores = grown;
        b->capacity = cap;
    }
    /* after every entry with a score >= the new one: earlier posts win ties */
    pos = b->count;
    while (pos > 0 && b->scores[pos - 1] < score)
        pos--;
    memmove(&b->scores[pos + 1], &b->scores[pos], (size_t)(b->count - pos) * sizeof(int));
    b->scores[pos] = score;
    b->count++;
}

/* Copies ranks first..last (1-based, inclusive, clamped to the board) into the download buffer. */
static bool download_ranks(const Board *b, int first, int last)
{
    int rank;
    s_downloadedCount = 0;
    if (first < 1)
        first = 1;
    if (last > b->count)
        last = b->count;
    if (last < first)
        return true;
    if (last - first + 1 > s_downloadedCapacity)
    {
        DownloadedEntry *grown = (DownloadedEntry *)realloc(s_downloaded,
            (size_t)(last - first + 1) * sizeof(DownloadedEntry));
        if (grown == NULL)
            return false;
        s_downloaded = grown;
        s_downloadedCapacity = last - first + 1;
    }
    for (rank = first; rank <= last; rank++)
    {
        s_downloaded[s_downloadedCount].score = b->scores[rank - 1];
        s_downloaded[s_downloadedCount].rank = rank;
        s_downloadedCount++;
    }
    return true;
}

/* ================================================================== exports */

/* bool [I1] */
EXPORT bool SyrirenSteam_Init(void)
{
    persona_name();
    return true;
}

EXPORT void SyrirenSteam_Shutdown(void)
{
    /* The client keeps running: achievements and boards stay for a later Init. */
}

/* bool [I1] */
EXPORT bool SyrirenSteam_IsSteamRunning(void)
{
    return true;
}

/* Every asynchronous call completes at once, so there is nothing left to dispatch. */
EXPORT void SyrirenSteam_RunCallbacks(void)
{
}

/* IntPtr -> static string */
EXPORT const char *SyrirenSteamFriend_GetPersonaName(void)
{
    return persona_name();
}

/* ---- stats / achievements */

EXPORT void SyrirenSteamStats_RequestStats(void)
{
    /* UserStatsReceived, delivered at once */
}

/* bool WITHOUT MarshalAs: 4-byte BOOL. Sets and "stores" the achievement. */
EXPORT int SyrirenSteamStats_SetAchievement(const char *l_achievementName)
{
    Achievement *a;
    if (l_achievementName == NULL || l_achievementName[0] == '\0')
        return 0;
    a = find_achievement(l_achievementName, true);
    if (a == NULL)
        return 0;
    a->achieved = true;
    return 1;
}

/* bool [I1] */
EXPORT bool SyrirenSteamStats_AchievementDone(const char *l_achievementName)
{
    Achievement *a = find_achievement(l_achievementName, false);
    return a != NULL && a->achieved;
}

/* ---- leaderboards */

/* bool [I1]: true once a FindLeaderboard has completed. */
EXPORT bool ParsiSteamStats_LeaderboardsReady(void)
{
    return s_leaderboardsReady;
}

/* Find-or-create by name, bound to the game's slot id; completes at once. */
EXPORT void ParsiSteamStats_FindLeaderboard(int i_leaderboardID, const char *l_leaderboardName)
{
    int board;
    if (l_leaderboardName == NULL || l_leaderboardName[0] == '\0')
        return;
    board = board_by_name(l_leaderboardName);
    if (board < 0)
        return;
    if (bind_slot(i_leaderboardID, board))
        s_leaderboardsReady = true;
}

/* bool [I1]: false for a slot no FindLeaderboard has bound (the managed side traces
 * "Invalid leaderboard") or a fetch type other than Global (the only one the game asks for).
 * The result replaces the previous download.
 *   0 Global:      ranks i_minRange..i_maxRange (1-based, inclusive). */
EXPORT bool SyrirenSteamStats_DownloadScores(int i_leaderboardID, int i_fetchType, int i_minRange, int i_maxRange)
{
    const Board *b = board_for_slot(i_leaderboardID);
    if (b == NULL)
        return false;
    switch (i_fetchType)
    {
    case 0:
        return download_ranks(b, i_minRange, i_maxRange);
    default:
        s_downloadedCount = 0;
        return false;
    }
}

/* Keeps every score posted to a bound slot; a score for an unbound slot is dropped. */
EXPORT void SyrirenSteamStats_PostScore(int i_leaderboardID, int l_score)
{
    Board *b = board_for_slot(i_leaderboardID);
    if (b != NULL)
        board_insert(b, l_score);
}

EXPORT int SyrirenSteamStats_GetScoreCount(void)
{
    return s_downloadedCount;
}

/* i_iScoreID: 0-based index into the last download. */
EXPORT int SyrirenSteamStats_GetScore(int i_iScoreID)
{
    if (i_iScoreID < 0 || i_iScoreID >= s_downloadedCount)
        return 0;
    return s_downloaded[i_iScoreID].score;
}

EXPORT int SyrirenSteamStats_GetScorerRank(int i_iScoreID)
{
    if (i_iScoreID < 0 || i_iScoreID >= s_downloadedCount)
        return 0;
    return s_downloaded[i_iScoreID].rank;
}

/* IntPtr: every entry is the local user's. */
EXPORT const char *SyrirenSteamStats_GetScorerName(int i_iScoreID)
{
    if (i_iScoreID < 0 || i_iScoreID >= s_downloadedCount)
        return "";
    return persona_name();
}
