using System;
using UnityEngine;

/// <summary>
/// A level as the server stores and sends it. Dates are strings ("s" format), enums are their
/// names, colours are "#RRGGBB"; each page carries the urls of its files.
/// </summary>
[System.Serializable]
public class JSON_Level {
    [System.Serializable]
    public class Page {
        public float x;
        public float y;
        public int block;
        public string backscreenType;
        public string backscreenColor;
        public string dataUrl;
        public string backgroundUrl;
        public string backscreenUrl;
    }

    public string error_code;
    public string _id = string.Empty;
    public string name = string.Empty;
    public string description = string.Empty;
    public PW_SimpleUser author;
    public string status;
    public string difficulty;
    public string mode;
    public string color;
    public string campaign;
    public string createdAt;
    public string updatedAt;
    public int likes;
    public int runs;
    public int version;
    public float bestScore;
    public float zoom = 1;
    public float startX;
    public float startY;
    public string thumb_url;
    public Page[] pages = new Page[0];

    public static JSON_Level CreateFromJSON(string jsonString) {
        return JsonUtility.FromJson<JSON_Level>(jsonString);
    }

    /// <summary>
    /// What PublishLevel sends of a level; the server adds the author, dates, counts and urls.
    /// </summary>
    public static JSON_Level CreateFromLevel(PW_Level level) {
        JSON_Level jsonLevel = new JSON_Level();
        jsonLevel._id = level._id;
        jsonLevel.name = level.name;
        jsonLevel.description = level.description;
        jsonLevel.mode = level.mode.ToString();
        jsonLevel.color = level.color.ToHex();
        jsonLevel.version = level.version;
        jsonLevel.zoom = level.zoom;
        jsonLevel.startX = level.startPosition.x;
        jsonLevel.startY = level.startPosition.y;
        jsonLevel.pages = new Page[level.GetNumberOfPages()];
        for (int i = 0; i < jsonLevel.pages.Length; i++) {
            PW_Page page = level.GetPage(i);
            Page jsonPage = new Page();
            jsonPage.x = page.position.x;
            jsonPage.y = page.position.y;
            jsonPage.block = (int)page.block;
            jsonPage.backscreenType = page.backscreenType.ToString();
            jsonPage.backscreenColor = page.backscreenColor.ToHex();
            jsonLevel.pages[i] = jsonPage;
        }
        return jsonLevel;
    }

    public string ToJson() {
        return JsonUtility.ToJson(this);
    }

    /// <summary>
    /// The level as the game keeps it, with its pages (no page data: LoadData downloads it from the
    /// urls). Null when the server sent no id.
    /// </summary>
    public PW_Level GetLevel(LIST_LEVEL_TYPE type, bool myLike) {
        if (string.IsNullOrEmpty(_id))
            return null;

        PW_Level level = new PW_Level(type);
        level._id = _id;
        level.name = name;
        level.description = description;
        level.author = author;
        level.status = PW_Level.GetStatus(status);
        level.difficulty = PW_Level.GetDifficulty(difficulty);
        // The server keeps a level awaiting votes as PUBLISHED with the difficulty UNTESTED.
        if (level.status == PW_Level.STATUS.PUBLISHED && level.difficulty == Level.DIFFICULTY.UNTESTED)
            level.status = PW_Level.STATUS.UNTESTED;
        level.mode = PW_Level.GetMode(mode);
        level.color = new PW_Color(color);
        level.campaign = string.IsNullOrEmpty(campaign) ? null : campaign;
        DateTime.TryParse(createdAt, out level.createdAt);
        DateTime.TryParse(updatedAt, out level.updatedAt);
        level.likes = likes;
        level.runs = runs;
        level.version = version;
        level.bestScore = bestScore;
        level.zoom = zoom;
        level.startPosition = new Vector2Serializer(startX, startY);
        level.thumb_url = thumb_url;
        level.myLike = myLike;

        foreach (Page jsonPage in pages) {
            PW_Page page = new PW_Page(level);
            page.position = new Vector2Serializer(jsonPage.x, jsonPage.y);
            page.block = (PW_Page.BLOCK)jsonPage.block;
            page.backscreenType = PW_Page.GetScreenType(jsonPage.backscreenType);
            page.backscreenColor = new PW_Color(jsonPage.backscreenColor);
            page.dataUrl = jsonPage.dataUrl;
            page.backgroundUrl = jsonPage.backgroundUrl;
            page.backscreenUrl = jsonPage.backscreenUrl;
        }

        return level;
    }
}
