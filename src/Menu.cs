/*
 * Runs the menus as one static state machine. ShowMenu sets the menu type and calls its Init
 * method, and CoralGame then calls Update and Draw each frame while active is set; both pick the
 * Pause, Campaign, Title or Story handler by type. The first Update after a menu opens only calls
 * ResetButtons, so a button still held from before does not act in the new menu. Most handlers
 * call UpdateMenuCommands, which turns gamepad and keyboard state into press flags with copies
 * from the previous frame, so an action fires once on the change from released to pressed. The
 * text helpers turn '~' codes into button icons.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Coral
{
    static class Menu
    {
        /// <summary>
        /// Upper bound for World.onLevel in UpdateCampaign, where the level wraps through the range
        /// 1 to 50.
        /// </summary>
        public const int totalLevels=50;
        public static bool active;
        /// <summary>
        /// Index of the highlighted row; the Update methods wrap it into 0 to selectionsTotal - 1.
        /// </summary>
        public static int selection;
        public static int selectionsTotal;
        public static MenuType type = MenuType.None;
        /// <summary>
        /// The menu that UpdateStory goes back to. When it holds Title, leaving the story closes
        /// the menus and starts the tutorial instead.
        /// </summary>
        public static MenuType lastMenu = MenuType.Title;
        /// <summary>
        /// Set by ShowMenu and cleared by the next Update, which spends that frame only on
        /// ResetButtons.
        /// </summary>
        public static bool first;
        /// <summary>
        /// Drawing cursor for DrawResultsString, which moves sy down by 1.5 * ystep per row.
        /// DrawAutoMap has its own local sx and sy that hide these fields.
        /// </summary>
        public static int sx, sy, ystep, columnWidth;
        public static bool controlSelected;
        /// <summary>
        /// Cleared by InitPause, so DrawAutoMap rebuilds mapColor from the canvas once each time
        /// the pause menu opens.
        /// </summary>
        public static bool mapRendered;
        /// <summary>
        /// Keeps the pause cursor between openings: UpdatePause stores it and InitPause restores
        /// it.
        /// </summary>
        public static int pauseSelection;
        // input commands
        public static float delayTimer;
        /// <summary>
        /// Vertical offset of the story text in pixels. UpdateStory clamps it to -600..0, and 0
        /// shows the first line at the top.
        /// </summary>
        public static float scrollText;
        public static GamePadState gamePadState, lastGamePadState;
        /// <summary>
        /// State of each menu action in this frame. An action counts only when its flag is true and
        /// the matching lastPress flag is false.
        /// </summary>
        public static bool pressNext, pressBack, pressLeft, pressRight, pressUp, pressDown, pressStart;
        public static bool lastPressNext, lastPressBack, lastPressLeft, lastPressRight, lastPressUp, lastPressDown, lastPressStart;
        public static string messageText = "";
        /// <summary>
        /// ShowMessage sets messageText, messageTimer and messageColor together.
        /// </summary>
        public static float messageTimer;
        public static Color messageColor = Color.White;
        /// <summary>
        /// Item counts for the pause menu's Items page. InitPause copies the values from
        /// Profile.stats and sets the totals.
        /// </summary>
        public static int amulets, amuletsTotal;
        public static int health, healthTotal;
        public static int mana, manaTotal;
        public static int tail, tailTotal;
        public static int coins, coinsTotal;
        /// <summary>
        /// One colour per map tile, row-major: the tile at (x, y) is entry y * 512 + x. It is
        /// uploaded to drawTexture each frame the map page is drawn.
        /// </summary>
        public static Color[] mapColor = new Color[512 * 512];
        /// <summary>
        /// Angle in degrees (0 to 359) used to index Global.angleLookup for the flashing player
        /// square. It moves 10 per draw, so one cycle takes 36 draws.
        /// </summary>
        public static int flashCycle=0;
        /// <summary>
        /// Created once on the first map draw, then refilled from mapColor on every later draw.
        /// </summary>
        public static Texture2D drawTexture=null;

        /// <summary>
        /// Opens a menu. It does not check whether one is already open, so UpdateStory can call it
        /// to switch straight back to the pause menu.
        /// </summary>
        public static void ShowMenu(MenuType atype)
        {
            active = true;
            type = atype;
            first = true;

            // Tail.process is written under Tail.processLock. CoralGame can run the tail on its
            // own thread, and taking the lock keeps this write in order with other code that holds
            // it.
            lock (Tail.processLock)
            {
                Tail.process = 0;
            }

            // MenuType.None has no Init case; for it only active, type and first change.
            switch (type)
            {
                case MenuType.Pause: InitPause(); break;
                case MenuType.Campaign: InitCampaign(); break;
                case MenuType.Title: InitTitle(); break;
                case MenuType.Story: InitStory(); break;
            }

        }

        /// <summary>
        /// Hud.ShowMessage runs after the menu because a Deferred sprite batch draws in call order,
        /// so the message lands on top of the menu.
        /// </summary>
        public static void Draw()
        {
            switch (type)
            {
                case MenuType.Pause: DrawPause(); break;
                case MenuType.Campaign: DrawCampaign(); break;
                case MenuType.Title: DrawTitle(); break;
                case MenuType.Story: DrawStory(); break;
            }

            Hud.ShowMessage();
        }        

        public static void Update()
        {
            // Both states are read for Global.controlPlayer. UpdatePause checks the X button by
            // comparing them directly.
            lastGamePadState = gamePadState;
            gamePadState = GamePad.GetState((PlayerIndex)Global.controlPlayer);

            // ResetButtons sets every press and lastPress flag to true. Each action therefore
            // needs a release first: Start held to open the pause menu cannot close it again in
            // the next frame.
            if (first)
            {
                first = false;
                ResetButtons();
                return;
            }

            switch (type)
            {
                case MenuType.Pause: UpdatePause(); break;
                case MenuType.Campaign: UpdateCampaign(); break;
                case MenuType.Title: UpdateTitle(); break;
                case MenuType.Story: UpdateStory(); break;
            }
        }

        /// <summary>
        /// Moves the position back by half the measured text size, so the given point becomes the
        /// centre of the text.
        /// </summary>
        public static void DrawCenteredText(Vector2 position, string text, Color color)
        {
            Vector2 size = Global.font1.MeasureString(text);
            position -= size / 2.0f;
            Global.spriteBatch.DrawString(Global.font1, text, position, color);
        }

        public static void ResetButtons()
        {
            pressNext = pressBack = pressLeft = pressRight = pressUp = pressDown = pressStart = true;
            lastPressNext = lastPressBack = lastPressLeft = lastPressRight = lastPressUp = lastPressDown = lastPressStart = true;
        }

        /// <summary>
        /// Restores the last pause row and fixes the ten entries. The item counts are copied from
        /// the profile only here; the coin row reads Profile.stats.coins again when drawing.
        /// </summary>
        public static void InitPause()
        {
            selection = pauseSelection;
            selectionsTotal = 10;
            mapRendered = false;

            amuletsTotal = 10;
            healthTotal = 6;
            manaTotal = 6;
            tailTotal = 10;
            coinsTotal = 200;

            amulets = Profile.stats.amulets;
            health = Profile.stats.maxHealth;
            mana = Profile.stats.maxMana;
            tail = Profile.stats.maxTail;
            coins = Profile.stats.coins;
        }

        /// <summary>
        /// Rows 0 to 7 line up with GetHelpTextRight. Texts such as "~A" are drawn as button icons
        /// by DrawTextSpecial, and any other index gives "???".
        /// </summary>
        public static string GetHelpTextLeft(int idx)
        {
            switch (idx)
            {
                case 0: return "Left Thumb Stick";
                case 1: return "Right Thumb Stick";
                case 2: return "Left or Right Bumper";
                case 3: return "~A";
                case 4: return "~B";
                case 5: return "~X";
                case 6: return "~Y";
                case 7: return "Start";
            }

            return "???";
        }

        /// <summary>
        /// The texts follow the control scheme in Profile.stats.primaryControl, which the X button
        /// switches on the Options row of the pause menu.
        /// </summary>
        public static string GetHelpTextRight(int idx)
        {
            if (Profile.stats.primaryControl)
            {
                switch (idx)
                {
                    case 0: return "Move Body";
                    case 1: return "Aim / Tail Control";
                    case 2: return "Activate Tail Control";
                    case 3: return "Relax";
                    case 4: return "Fireball Active";
                    case 5: return "Frostbolt Active";
                    case 6: return "Activate Portal";
                    case 7: return "Menu";
                }
            }
            else
            {
                switch (idx)
                {
                    case 0: return "Move Body / Aim";
                    case 1: return "Move Tail";
                    case 2: return "Relax";
                    case 3: return "Relax";
                    case 4: return "Fireball";
                    case 5: return "Frostbolt";
                    case 6: return "Activate";
                    case 7: return "Menu";
                }
            }

            return "???";
        }

        /// <summary>
        /// The index is the pause row. DrawPause and UpdatePause test the same numbers, so
        /// reordering these entries means changing both. Row 9 depends on trial mode.
        /// </summary>
        public static string GetPauseSelectionText(int idx)
        {
            switch (idx)
            {
                case 0: return "Help";
                case 1: return "Items";
                case 2: return "Map";
                case 3: return "Save";
                case 4: return "Retry";
                case 5: return "Credits";
                case 6: return "Storage";
                case 7: return "Options";
                case 8: return "Story";
                case 9: return Global.IsGuideTrialMode() ? "Purchase" : "Quit";
            }

            return "???";
        }

        /// <summary>
        /// DrawPause asks for rows 0 to 14, 40 pixels apart. Rows 3, 7 and 11 fall through to the
        /// empty string and give blank lines between groups.
        /// </summary>
        public static string GetCreditsText(int idx)
        {
            switch (idx)
            {
                case 0: return "Game Design & Programming:";
                case 1: return "Alex Rowan";
                case 2: return "http://www.bluefingames.example";
                case 4: return "Lead Artist:";
                case 5: return "Sam Dorrit";
                case 6: return "http://www.artist-studio.example";
                case 8: return "Title Music:";
                case 9: return "Pat Merrow";
                case 10: return "http://composer-one.example/musics";
                case 12: return "All Other Music:";
                case 13: return "Chris Wendell";
                case 14: return "http://composer-two.example";
            }

            return "";
        }

        /// <summary>
        /// Draws a column of ten 360 by 80 tiles, one per row. Next to it is a panel whose content
        /// depends on selection. Above both, a centred line near the bottom of the title area tells
        /// how to continue.
        /// </summary>
        public static void DrawPause()
        {
            DrawCenteredText(new Vector2(960, Camera.titleArea.Bottom - 20), "Press Start to continue playing.", Color.White);

            int i, x, y;
            string text="";
            string v = "";
            Texture2D tex=null;
            int sourceX = 0;
            int sourceY = 0;

            for (i = 0; i < selectionsTotal; i++)
            {

                x = Camera.titleArea.Left;
                y = Camera.titleArea.Top + i * 80;

                text = GetPauseSelectionText(i);

                // The selected tile is yellow; the others are half-transparent grey.
                DrawLargeSelector(x, y, 360, 80, selection == i ? Color.Yellow : new Color(128, 128, 128, 128));

                Global.spriteBatch.DrawString(Global.font1, text, new Vector2(x + 16, y + 16), Color.White);
            }

            // The panel starts 20 pixels right of the row column. Its height leaves 80 pixels free
            // at the bottom, where the "Press Start" line sits.
            x = Camera.titleArea.Left + 360 + 20;
            y = Camera.titleArea.Top;

            // draw background selector
            DrawLargeSelector(x, y, Camera.titleArea.Width - 360, Camera.titleArea.Height - 80, new Color(64,64,64,128));

            // Help page: eight rows 64 pixels apart, with the action text 600 pixels right of the
            // control name.
            if (selection == 0)
            {
                x += 32;
                y += 32;

                for (i = 0; i < 8; i++)
                {
                    DrawTextSpecial(GetHelpTextLeft(i), new Vector2(x, y), Color.White, 1.0f, false);
                    DrawTextSpecial(GetHelpTextRight(i), new Vector2(x + 600, y), Color.White, 1.0f, false);
                    y += 64;
                }
            }
            if (selection == 1)
            {
                x += 32;
                y += 32;

                // Five item rows 80 pixels apart. Each icon is the top-left 64 by 64 of its
                // texture, drawn at 64 by 64, with the label and the "n of total" text in columns
                // 80 and 280 pixels to the right.
                for (i = 0; i < 5; i++)
                {
                    sourceX = 64;
                    sourceY = 64;

                    switch (i)
                    {
                        case 0: text = "Amulets:"; v = string.Format("{0} of {1}", amulets, amuletsTotal); tex = Tex.amulet; break;
                        case 1: text = "Health:"; v = string.Format("{0} of {1}", health, healthTotal); tex = Tex.healthMax; break;
                        case 2: text = "Mana:"; v = string.Format("{0} of {1}", mana, manaTotal); tex = Tex.manaMax; break;
                        case 3: text = "Tail:"; v = string.Format("{0} of {1}", tail, tailTotal); tex = Tex.tail; break;
                        case 4: text = "Coins:"; v = string.Format("{0} of {1}", Profile.stats.coins, coinsTotal); tex = Tex.coin; break;
                    }

                    Global.spriteBatch.Draw(tex, new Rectangle(x, y, 64, 64), new Rectangle(0, 0, sourceX, sourceY), Color.White);
                    Global.spriteBatch.DrawString(Global.font1, text, new Vector2(x + 80, y + 8), Color.White);
                    Global.spriteBatch.DrawString(Global.font1, v, new Vector2(x + 280, y + 8), Color.White);

                    y += 80;
                }

                // After the five rows, y is 32 + 5 * 80 = 432 pixels below the panel top, where
                // the key row is drawn.
                x += 10;
                Global.spriteBatch.DrawString(Global.font1, "Keys:", new Vector2(x, y + 4), Color.White);
                x += 120;

                // The eight key slots are tinted with MapItem.Key1 + i, so the eight key items
                // must be consecutive in MapItem. A missing key leaves a gap of 64 pixels, keeping
                // every key in its own slot.
                for (i = 0; i < Stats.maxKeys; i++)
                {
                    // hasKey is indexed by slot, so slot i shows key i only when that key has been
                    // collected.
                    if (Profile.stats.hasKey[i])
                    {
                        Global.spriteBatch.Draw(Tex.keyItem, new Vector2(x, y), World.GetKeyColor((MapItem)((int)MapItem.Key1 + i)));
                    }

                    x += 64;
                }
            }
            // The map is drawn from its own fixed position, computed inside DrawAutoMap, not from
            // x and y here.
            if (selection == 2)
            {
                DrawAutoMap();
            }
            if (selection == 3)
            {
                DrawTextSpecial("Press ~A to save your progress.", new Vector2(x + 32, y + 32), Color.White, 1.0f, false);
            }
            if (selection == 4)
            {
                DrawTextSpecial("Press ~A to restart at the blue portal.", new Vector2(x + 32, y + 32), Color.White, 1.0f, false);
            }
            if (selection == 5)
            {
                x += 32;
                y += 32;

                for (i = 0; i < 15; i++)
                {
                    Global.spriteBatch.DrawString(Global.font1, GetCreditsText(i), new Vector2(x, y), Color.White);
                    y += 40;
                }
            }
            if (selection == 6)
            {
                DrawTextSpecial("Press ~A to reselect a storage device.", new Vector2(x + 32, y + 32), Color.White, 1.0f, false);
                DrawTextSpecial("Warning:  Changing storage devices will overwrite any existing", new Vector2(x + 32, y + 32 + 80), Color.White, 1.0f, false);
                DrawTextSpecial("save on that device.", new Vector2(x + 32, y + 32 + 120), Color.White, 1.0f, false);
            }
            if (selection == 7)
            {
                // The prompt shows the state the A button would switch to, read from Music.enabled
                // every frame.
                DrawTextSpecial("Press ~A to turn the music " + (Music.enabled ? "off." : "on."), new Vector2(x + 32, y + 32), Color.White, 1.0f, false);
                DrawTextSpecial("Press ~X to toggle control scheme.  Currently: " + (Profile.stats.primaryControl ? "Primary" : "Alternate"), new Vector2(x + 32, y + 32 + 64), Color.White, 1.0f, false);
            }
            if (selection == 8)
            {
                DrawTextSpecial("Press ~A to view the story.", new Vector2(x + 32, y + 32), Color.White, 1.0f, false);
            }
            if (selection == 9)
            {
                if (Global.IsGuideTrialMode())
                {
                    DrawTextSpecial("Press ~A to purchase the game.", new Vector2(x + 32, y + 32), Color.White, 1.0f, false);
                }
                else
                {
                    DrawTextSpecial("Press ~A to quit the game.", new Vector2(x + 32, y + 32), Color.White, 1.0f, false);
                }
            }
        }

        /// <summary>
        /// UpdateMenuCommands runs first so the press and lastPress flags compare this frame with
        /// the one before. The first wrap check deals with a selection still out of range when the
        /// menu opens.
        /// </summary>
        public static void UpdatePause()
        {
            UpdateMenuCommands();

            if (selection >= selectionsTotal) selection = 0;

            // Moving down from row 9 wraps to row 0, and moving up from row 0 wraps to row 9.
            if (pressDown && !lastPressDown)
            {
                selection++;
                if (selection >= selectionsTotal) selection = 0;
            }
            if (pressUp && !lastPressUp)
            {
                selection--;
                if (selection < 0) selection = selectionsTotal-1;
            }
            // Start or Back closes the pause menu. The return skips the rest of this frame's
            // handling, including storing pauseSelection.
            if ((pressStart && !lastPressStart) || (pressBack && !lastPressBack))
            {
                // close menu
                CloseMenu();
                return;
            }
            if (pressNext && !lastPressNext)
            {
                // Only sets Profile.saveRequested; the save itself is not done in this method.
                if (selection == 3) Profile.saveRequested = true;
                // Retry closes the menu first, then sets health to 0 and calls Kill.
                if (selection == 4)
                {
                    CloseMenu();
                    World.player.health = 0;
                    World.player.Kill();
                }
                // Clears the failure flag and the current device before calling
                // Profile.ValidateStorage.
                if (selection == 6)
                {
                    Profile.storageSelectFail = false;
                    Profile.storageDevice = null;
                    Profile.ValidateStorage();
                }
                if (selection == 7) Music.SetMusic(!Music.enabled);
                // lastMenu is set to Pause, so leaving the story calls ShowMenu(Pause). InitPause
                // then restores row 8 from pauseSelection.
                if (selection == 8)
                {
                    // story
                    lastMenu = MenuType.Pause;
                    ShowMenu(MenuType.Story);
                }
                // In trial mode this row opens the marketplace. If the player cannot buy, or the
                // call throws, a message is shown through ShowMessage instead.
                if (selection == 9)
                {
                    if (Global.IsGuideTrialMode())
                    {
                        // marketplace
                        try
                        {
                            if (IsMarketplaceEnabled((PlayerIndex)Global.controlPlayer))
                            {
                                Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace((PlayerIndex)Global.controlPlayer);
                            }
                            else
                            {
                                ShowMessage("You must be signed in with a Marketplace enabled account.", Color.White, 3);
                            }
                        }
                        catch
                        {
                            ShowMessage("Error accessing Xbox LIVE Marketplace!", Color.Red, 3);
                        }
                    }
                    else
                    {
                        Program.game.ExitGame();
                    }
                }
            }
            // The X toggle reads the raw gamepad states, not the press flags, so only a gamepad
            // can switch the control scheme. It acts once, when X changes from released to
            // pressed.
            if (gamePadState.Buttons.X == ButtonState.Pressed)
            {
                if (lastGamePadState.Buttons.X == ButtonState.Released)
                {
                    if (selection == 7)
                    {
                        Profile.stats.primaryControl = !Profile.stats.primaryControl;
                    }
                }
            }

            // Stored on every frame that reaches this line, so the next InitPause reopens on the
            // same row.
            pauseSelection = selection;

        }

        /// <summary>
        /// Looks up the signed-in gamer with the given player index. It returns false as soon as
        /// that gamer is not signed in to the online service, and true when the gamer may buy
        /// content. With no matching gamer it returns false.
        /// </summary>
        public static bool IsMarketplaceEnabled(PlayerIndex playerIndex)
        {
            foreach (Microsoft.Xna.Framework.GamerServices.SignedInGamer sig in Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers)
            {
                if (sig.PlayerIndex == playerIndex)
                {
                    if (sig.IsSignedInToLive)
                    {
                        if (sig.Privileges.AllowPurchaseContent)
                            return true;
                    }
                    else
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the explored map in the pause panel. Once per opening it copies the canvas pixels
        /// and darkens the explored tiles. Each frame it paints a flashing 3 by 3 player block,
        /// uploads the 512 by 512 buffer and draws it as a size by size square. It then marks the
        /// first objective whose tile is not yet activated.
        /// </summary>
        public static void DrawAutoMap()
        {
            int cx, cy;
            int i, j;
            int flash;
            // These locals hide the Menu fields of the same name. The square sits 32 pixels inside
            // the panel, and size is the panel height less 64 pixels of margin.
            int sx = Camera.titleArea.Left + 360 + 20+32;
            int sy = Camera.titleArea.Top+32;
            int size = Camera.titleArea.Height-80-64;
            int x, y, legendX;
            Tile tile;
            Color v;
            Color vplayer;
            Color vobj;


            if (!mapRendered)
            {
                mapRendered = true;

                // The canvas pixels are read into mapColor with 512 pixels per row, as the y * 512
                // + x indexing below expects.
                Tex.canvas.GetData<Color>(mapColor);

                for (y = 0; y < World.height; y++)
                {
                    for (x = 0; x < World.width; x++)
                    {
                        tile = World.tile[x, y];

                        // Only tiles for which CheckAutoMap returns true are darkened; other tiles
                        // keep the canvas colour.
                        if (Profile.stats.CheckAutoMap(x, y))
                        {
                            v = mapColor[y * 512 + x];

                            // && binds tighter than ||. A tile takes the lighter shade when it is
                            // non-blocking and not stone or dirt brown, or when it is breakable
                            // dirt. For example, a channel of 240 becomes 160, while a wall pixel
                            // of 240 becomes 60.
                            if(tile.block==MapBlock.No && tile.texture!=Tex.stoneBrown && tile.texture!=Tex.dirtBrown || tile.breakable==MapBreak.Dirt)
                            {
                                v.R = (byte)(v.R * 2 / 3);
                                v.G = (byte)(v.G * 2 / 3);
                                v.B = (byte)(v.B * 2 / 3);
                            }
                            else
                            {
                                v.R = (byte)(v.R / 4);
                                v.G = (byte)(v.G / 4);
                                v.B = (byte)(v.B / 4);
                            }

                            // The change is written back into mapColor, and mapRendered stays
                            // true, so this darkening runs only once per opening.
                            mapColor[y*512+x]=v;
                        }
                    }
                }
            }

            // The player's tile is found by integer division of the world position by the tile
            // size.
            x = (int)(World.player.position.X / World.tileSize);
            y = (int)(World.player.position.Y / World.tileSize);

            // The player colour's green and blue channels follow the absolute X value of the
            // lookup entry. For an X of 0.5, flash is 127 (the cast truncates 127.5), giving the
            // colour (255, 127, 127).
            flash = (int)(Global.angleLookup[flashCycle].X * 255);
            if (flash < 0) flash = -flash;
            vplayer = new Color(255, flash, flash);
            vobj = Color.Lime;

            // Paints the 3 by 3 tiles around the player. The bounds test skips cells that fall
            // outside the 512 by 512 buffer when the player is at an edge.
            for (j = -1; j <= 1; j++)
            {
                for (i = -1; i <= 1; i++)
                {
                    cx = x + i;
                    cy = y + j;

                    if (cx >= 0 && cy >= 0 && cx < 512 && cy < 512)
                    {
                        mapColor[cy * 512 + cx] = vplayer;
                    }
                }
            }

            // The step is 10 degrees per draw, wrapped back below 360 so the index stays within
            // the lookup table.
            flashCycle += 10;

            if (flashCycle >= 360) flashCycle -= 360;

            int objective, max;

            if(drawTexture==null)
            {
                drawTexture = new Texture2D(Global.graphics.GraphicsDevice, 512, 512);
            }

            // Uploaded every frame because the player block changes colour each draw.
            drawTexture.SetData<Color>(mapColor);
            Global.spriteBatch.Draw(drawTexture, new Rectangle(sx, sy, size, size), Color.White);

            // Objectives are checked in index order and the loop stops at the first one that is
            // not activated, so only one marker is shown. Tile coordinates are scaled by size /
            // 512: if size were 840, tile 303 would be drawn 497 pixels in.
            max = GetMaxObjective();
            for (objective = 0; objective < max; objective++)
            {
                GetObjectiveLocation(objective, out x, out y);
                if (World.tile[x, y].activated == false)
                {
                    x = (int)((float)x * size / 512);
                    y = (int)((float)y * size / 512);
                    Global.spriteBatch.Draw(Tex.marker, new Rectangle(sx + x, sy + y, 16, 16), null, vobj, 0, new Vector2(7, 7), SpriteEffects.None, 0);
                    break;
                }
            }

            // The legend column stands to the right of the map.
            legendX = sx + size + 32;
            // The legend uses vplayer, so its swatch flashes in step with the player block on the
            // map.
            Global.spriteBatch.Draw(Tex.white, new Rectangle(legendX+4, sy + 4,24,24), null, vplayer, 0, new Vector2(0, 0), SpriteEffects.None, 0.0f);
            Global.spriteBatch.DrawString(Global.font1, "Player", new Vector2(legendX + 64, sy - 8), Color.White);

            Global.spriteBatch.Draw(Tex.marker, new Rectangle(legendX, sy + 64, 32,32), null, vobj, 0, new Vector2(0, 0), SpriteEffects.None, 0);
            Global.spriteBatch.DrawString(Global.font1, "Objective", new Vector2(legendX + 64, sy +56), Color.White);
        }

        /// <summary>
        /// Matches the sixteen cases, 0 to 15, in GetObjectiveLocation.
        /// </summary>
        public static int GetMaxObjective()
        {
            return 16;
        }

        /// <summary>
        /// Returns the tile coordinates of objective idx on the 512 by 512 map. An index with no
        /// case gives (0, 0).
        /// </summary>
        public static void GetObjectiveLocation(int idx, out int x, out int y)
        {
            x = y = 0;

            switch (idx)
            {
                case 0: x = 303; y = 255; break;
                case 1: x = 55; y = 242; break;
                case 2: x = 22; y = 264; break;
                case 3: x = 418; y = 152; break;
                case 4: x = 355; y = 129; break;
                case 5: x = 492; y = 378; break;
                case 6: x = 500; y = 305; break;
                case 7: x = 309; y = 371; break;
                case 8: x = 124; y = 471; break;
                case 9: x = 86; y = 458; break;
                case 10: x = 14; y = 438; break;
                case 11: x = 311; y = 116; break;
                case 12: x = 188; y = 11; break;
                case 13: x = 379; y = 454; break;
                case 14: x = 363; y = 492; break;
                case 15: x = 374; y = 481; break;
            }
        }

        // campaign

        public static void InitCampaign()
        {
            // Clears the press state as well, so the button that opened this menu must be released
            // before it acts here.
            ResetButtons();
            selection = 0;
            selectionsTotal = 10;
        }

        /// <summary>
        /// Row 0 is the level row; every other row gives "???".
        /// </summary>
        public static string GetBattleLeftText(int sel)
        {
            if (sel == 0) return "Level:";
            return "???";
        }

        /// <summary>
        /// Row 0 shows the level number and row 1 its name from World.GetLevelName.
        /// </summary>
        public static string GetBattleRightText(int sel)
        {
            if (sel == 0) return string.Format("{0}",World.onLevel);
            if (sel == 1) return World.GetLevelName();
            return "???";
        }

        /// <summary>
        /// Draws text one character at a time. "~A", "~B", "~X" and "~Y" become the 32 by 32 cell
        /// at x 0, 32, 64 or 96 of Tex.buttons, drawn cy pixels square. Each icon moves the pen cx
        /// pixels and skips the letter. When centred, the width comes from MeasureString over the
        /// raw string, so the code characters are measured as text. At scale 1.2, cx is 48 and cy
        /// is 57.
        /// </summary>
        public static void DrawTextSpecial(string text, Vector2 position, Color color, float scale, bool center )
        {
            int i, j;
            float x, y;
            string t;
            int cx = (int)(40 * scale);
            int cy = (int)(48 * scale);

            if (center)
            {
                Vector2 size=Global.font1.MeasureString(text)*scale;

                position -= size / 2;
            }

            j = text.Length;

            x = position.X;
            y = position.Y;

            for (i = 0; i < j; i++)
            {
                if (text[i] == '~')
                {
                    if (text[i + 1] == 'A')
                    {
                        Global.spriteBatch.Draw(Tex.buttons, new Rectangle((int)x, (int)y + 4, cy, cy), new Rectangle(0, 0, 32, 32), Color.White);
                    }
                    if (text[i + 1] == 'B')
                    {
                        Global.spriteBatch.Draw(Tex.buttons, new Rectangle((int)x, (int)y + 4, cy, cy), new Rectangle(32, 0, 32, 32), Color.White);
                    }
                    if (text[i + 1] == 'X')
                    {
                        Global.spriteBatch.Draw(Tex.buttons, new Rectangle((int)x, (int)y + 4, cy, cy), new Rectangle(64, 0, 32, 32), Color.White);
                    }
                    if (text[i + 1] == 'Y')
                    {
                        Global.spriteBatch.Draw(Tex.buttons, new Rectangle((int)x, (int)y + 4, cy, cy), new Rectangle(96, 0, 32, 32), Color.White);
                    }

                    // Any "~" pair moves the pen on by cx, even when the letter matches no icon
                    // and nothing is drawn.
                    x += cx;
                    i++;
                }
                else
                {
                    t = string.Format("{0}",text[i]);

                    // A black copy 2 pixels down and right, with the text's alpha, gives each
                    // character a shadow under the coloured copy.
                    Global.spriteBatch.DrawString(Global.font1, t, new Vector2(x + 2, y + 2), new Color((byte)0, (byte)0, (byte)0, color.A), 0, new Vector2(), scale, SpriteEffects.None, 0.5f);
                    Global.spriteBatch.DrawString(Global.font1, t, new Vector2(x, y), color, 0, new Vector2(), scale, SpriteEffects.None, 0.5f);

                    x+=Global.font1.MeasureString(t).X*scale;
                }
            }
        }

        public static void InitTitle()
        {
            // Player 0 controls the menus until UpdateTitle learns which gamepad pressed A or
            // Start.
            Global.controlPlayer = 0;
        }

        public static void DrawTitle()
        {
            bool loaded = Tex.loaded;
            float x;
            string text;

            Global.spriteBatch.Draw(Tex.title, new Rectangle(0, 0, Camera.screenWidth, Camera.screenHeight), Color.White);

            x = 960;

            // "Checking save..." takes priority over the "Press A" prompt, and that prompt only
            // shows once Tex.loaded is true.
            if (Profile.loadRequested)
            {
                text = "Checking save...";
            }
            else if (loaded)
            {
                text = "Press ~A to Begin";
            }
            else
            {
                text = "Loading...  Please Wait.";
            }


            DrawTextSpecial(text, new Vector2(x, 700), Color.White, 1.2f, true);
            DrawTextSpecial("v1.1", new Vector2(x, 870), Color.White, 0.8f, true);
            DrawTextSpecial(string.Format("{0}2010, Bluefin Games", '\u00A9'), new Vector2(x, 910), Color.White, 1.0f, true);
            DrawTextSpecial("www.bluefingames.example", new Vector2(x, 950), Color.White, 1.0f, true);
        }

        public static void UpdateTitle()
        {
            // Input is ignored until the textures have loaded.
            if (!Tex.loaded) return;

            int i;
            bool pressed = false;

            // Every gamepad is polled, and the last one in index order with A or Start held
            // becomes the control player. A Back button on any gamepad exits. The loop writes the
            // shared gamePadState field.
            for (i = 0; i < 4; i++)
            {
                gamePadState = GamePad.GetState((PlayerIndex)i);

                if (gamePadState.Buttons.A == ButtonState.Pressed || gamePadState.Buttons.Start == ButtonState.Pressed)
                {
                    Global.controlPlayer = i;
                    pressed = true;
                }

                if (gamePadState.Buttons.Back == ButtonState.Pressed)
                {
                    // exit game
                    Program.game.ExitGame();
                }
            }

            // Keyboard A also counts as a press and selects player 0, after any gamepad choice.
            if (Global.keyboardState.IsKeyDown(Keys.A))
            {
                Global.controlPlayer = 0;
                pressed = true;
            }

            // controlSelected keeps the load from being requested more than once, however long the
            // button is held.
            if (pressed && !controlSelected)
            {
                controlSelected = true;
                Profile.loadRequested = true;
            }

            // The title waits on the profile's load result. A successful load starts the game and
            // closes the menus. A failed load or storage choice does the same and then opens the
            // story, which makes the menus active again.
            if (Profile.loadSuccess || Profile.loadFailed || Profile.storageSelectFail)
            {
                StartGame();
                CloseMenu();

                if (Profile.loadFailed || Profile.storageSelectFail)
                {
                    // The story returns to lastMenu. If it still holds Title, leaving the story
                    // starts the tutorial.
                    ShowMenu(MenuType.Story);
                }
            }
        }

        public static void DrawCampaign()
        {
            // One row per selection, 50 pixels apart from y 300, with the label at x 200 and the
            // value at x 700. The selected row is yellow.
            DrawCenteredText(new Vector2(960, 100), "CAMPAIGN", Color.White);

            int i,y=300;

            for (i = 0; i < selectionsTotal; i++)
            {
                Color a = Color.White;

                if (i == selection) a = Color.Yellow;

                string text = GetBattleLeftText(i);
                Global.spriteBatch.DrawString(Global.font1, text, new Vector2(200, y), a);
                
                text = GetBattleRightText(i);
                Global.spriteBatch.DrawString(Global.font1, text, new Vector2(700, y), a);

                y += 50;
            }
        }

        /// <summary>
        /// Up and down move the row, wrapping as in the pause menu. Left and right change
        /// World.onLevel only on row 0, wrapping through 1 to totalLevels: left from 1 gives 50. A
        /// starts the game, and Back exits.
        /// </summary>
        public static void UpdateCampaign()
        {
            UpdateMenuCommands();
            if (selection >= selectionsTotal) selection = 0;

            if (pressDown && !lastPressDown)
            {
                selection++;
                if (selection >= selectionsTotal) selection = 0;
            }
            if (pressUp && !lastPressUp)
            {
                selection--;
                if (selection < 0) selection = selectionsTotal-1;
            }
            if (pressLeft && !lastPressLeft)
            {
                if (selection == 0)
                {
                    World.onLevel--;
                    if (World.onLevel < 1) World.onLevel = totalLevels;
                }
            }
            if (pressRight && !lastPressRight)
            {
                if (selection == 0)
                {
                    World.onLevel++;
                    if (World.onLevel > totalLevels) World.onLevel = 1;
                }
            }
            if (pressNext && !lastPressNext)
            {
                // start the game
                StartGame();
                CloseMenu();
                return;
            }
            if (pressBack && !lastPressBack)
            {
                // exit game
                Program.game.ExitGame();
            }

        }
            
        /// <summary>
        /// The world is drawn under no menu and under the pause menu. The title, campaign and story
        /// menus cover the whole screen, so CoralGame skips drawing the world for them.
        /// </summary>
        public static bool DrawWorld()
        {
            if (active == false) return true;

            if (type == MenuType.Pause) return true;

            return false;
        }

        public static void CloseMenu()
        {
            // Sets World.player.disableBButton as the menu closes, which the player code reads. In
            // the menus the B button also counts as Back.
            World.player.disableBButton = true;
            active = false;
        }

        /// <summary>
        /// Copies this frame's flags into the lastPress fields before reading input again. A or the
        /// A key is Next. B, Back or the B key is Back. Start or Z is Start. The D-pad, the arrow
        /// keys or the left stick past 0.75 on an axis give the four directions.
        /// </summary>
        public static void UpdateMenuCommands()
        {
            lastPressNext = pressNext;
            lastPressBack = pressBack;
            lastPressLeft = pressLeft;
            lastPressRight = pressRight;
            lastPressUp = pressUp;
            lastPressDown = pressDown;
            lastPressStart = pressStart;

            if (gamePadState.Buttons.A == ButtonState.Pressed || Global.keyboardState.IsKeyDown(Keys.A))
            {
                pressNext = true;
            }
            else
            {
                pressNext = false;
            }
            
            if (gamePadState.Buttons.B == ButtonState.Pressed || gamePadState.Buttons.Back == ButtonState.Pressed || Global.keyboardState.IsKeyDown(Keys.B))
            {
                pressBack = true;
            }
            else
            {
                pressBack = false;
            }

            if (gamePadState.Buttons.Start == ButtonState.Pressed || Global.keyboardState.IsKeyDown(Keys.Z))
            {
                pressStart = true;
            }
            else
            {
                pressStart = false;
            }

            if(gamePadState.ThumbSticks.Left.X<-0.75f || gamePadState.DPad.Left==ButtonState.Pressed || Global.keyboardState.IsKeyDown(Keys.Left))
            {
                 pressLeft = true;
            }
            else
            {
                pressLeft = false;
            }

            if (gamePadState.ThumbSticks.Left.X > 0.75f || gamePadState.DPad.Right == ButtonState.Pressed || Global.keyboardState.IsKeyDown(Keys.Right))
            {
                 pressRight = true;
            }
            else
            {
                pressRight = false;
            }

            if (gamePadState.ThumbSticks.Left.Y < -0.75f || gamePadState.DPad.Down == ButtonState.Pressed || Global.keyboardState.IsKeyDown(Keys.Down))
            {
                 pressDown = true;
            }
            else
            {
                 pressDown = false;
            }

            // A positive left stick Y counts as up, the opposite sign to the Down test above.
            if (gamePadState.ThumbSticks.Left.Y > 0.75f || gamePadState.DPad.Up == ButtonState.Pressed || Global.keyboardState.IsKeyDown(Keys.Up))
            {
                pressUp = true;
            }
            else
            {
                pressUp = false;
            }
        }

        // result

        public static void InitResults()
        {
            // Resets the same timer the story menu uses for its input delay.
            delayTimer = 0;
        }

        /// <summary>
        /// Draws the left text at scale 0.7 from sx. The right text is drawn at full scale in
        /// yellow, ending at sx + columnWidth. The cursor then moves down 1.5 rows: with a ystep of
        /// 40, sy grows by 60.
        /// </summary>
        public static void DrawResultsString(string left, string right)
        {
            Global.spriteBatch.DrawString(Global.font1, left, new Vector2(sx, sy), Color.White, 0, new Vector2(0, 0), 0.7f, SpriteEffects.None, 0.5f);

            Vector2 v = Global.font1.MeasureString(right);

            Global.spriteBatch.DrawString(Global.font1, right, new Vector2(sx + columnWidth - v.X, sy), Color.Yellow);

            sy += (int)(ystep * 1.5f);
        }


        public static void StartGame()
        {
            // Starting a game only calls World.Initialize. Closing the menus is left to the
            // caller.
            World.Initialize();
        }

        public static void EndGame()
        {
        }

        // story

        public static void InitStory()
        {
            // Global.moveAmount is the frame time in seconds, so A is ignored, and no prompt is
            // shown, for the first half second of the story.
            delayTimer = 0.5f;
        }

        public static int GetStoryTextCount()
        {
            // Matches the thirteen cases, 0 to 12, in GetStoryText.
            return 13;
        }

        public static string GetStoryText(int idx)
        {
            switch (idx)
            {
                case 0: return "Coral was a brilliant student.  She accelerated through the curriculum";
                case 1: return "faster than any other pupil in the history of the academy.  She was the";
                case 2: return "envy of every other mage's apprentice.  Unfortunately she did not learn";
                case 3: return "the price of failure when the risks were low.  One night while delving";
                case 4: return "into a new school of dark magic she came across an incantation she";
                case 5: return "couldn't resist trying.  It was a simple metamorphosis spell that would";
                case 6: return "change a dried out stick of oak into a live snake.  Tragically, the spell";
                case 7: return "backfired and the incantation instead was cast upon herself.  Her own";
                case 8: return "potency at magic proved to make the spell impossible to undo through";
                case 9: return "normal means.  The only way to reverse its effects was to collect ten";
                case 10: return "golden amulets from the Sylvan Dreamworld and combine them to";
                case 11: return "dispel the curse.  Exiled from her school due to her new form, she set";
                case 12: return "out to recover the artifacts she needed to return to her former self...";
            }

            return "???";
        }

        public static void DrawStory()
        {
            Global.spriteBatch.Draw(Tex.storyBackground, new Rectangle(0, 0, Camera.screenWidth, Camera.screenHeight), Color.White);
            int i;
            int total;
            float x, y;
            string s;

            total = GetStoryTextCount();

            for (i = 0; i < total; i++)
            {
                x = Camera.titleArea.Left;
                y = Camera.titleArea.Top + 150 + scrollText + i * 92;

                if (y >= (Camera.titleArea.Top + 150) && y <= Camera.titleArea.Bottom - 150)
                {
                    // A translucent dark blue copy one pixel down and right lies under the main
                    // black copy as a shadow, both at scale 1.2.
                    Global.spriteBatch.DrawString(Global.font1, GetStoryText(i), new Vector2(x+1, y+1), new Color(0, 0, 64, 128), 0, Vector2.Zero, 1.2f, SpriteEffects.None, 0.5f);
                    Global.spriteBatch.DrawString(Global.font1, GetStoryText(i), new Vector2(x, y), new Color(0, 0, 0, 192), 0, Vector2.Zero, 1.2f, SpriteEffects.None, 0.5f);
                }
            }

            if (delayTimer <= 0)
            {
                // Exact equality works because UpdateStory clamps scrollText to exactly -600 at
                // the end of the text.
                if (scrollText == -600f)
                {

                    s = "Press ~A to Continue";
                }
                else
                {
                    s = "Press Down to Scroll, or ~A to Skip";
                }
                DrawTextSpecial(s, new Vector2(960, Camera.titleArea.Bottom - 20), Color.White, 1.0f, true);
            }
        }

        /// <summary>
        /// After the delay, A returns to lastMenu, or, when that is Title, closes the menus and
        /// sets the tutorial step to 0. Otherwise the text scrolls at 300 pixels a second from the
        /// stick and from Up or Down. Down makes scrollText more negative, moving the text up, and
        /// the 600 pixel range takes two seconds to cross.
        /// </summary>
        public static void UpdateStory()
        {
            UpdateMenuCommands();

            if (pressNext && !lastPressNext && delayTimer <= 0)
            {
                if (lastMenu == MenuType.Title)
                {
                    CloseMenu();
                    Hud.tutorialStep = 0;
                }
                else
                {
                    ShowMenu(lastMenu);
                }

                return;
            }

            float speed = 300;

            scrollText += gamePadState.ThumbSticks.Left.Y * Global.moveAmount * speed;
            if (Global.keyboardState.IsKeyDown(Keys.Up) || gamePadState.DPad.Up==ButtonState.Pressed)
            {
                scrollText += Global.moveAmount * speed;
            }
            if(Global.keyboardState.IsKeyDown(Keys.Down) || gamePadState.DPad.Down==ButtonState.Pressed)
            {
                scrollText -= Global.moveAmount * speed;
            }

            // The clamp keeps scrollText between -600 and 0, so scrolling stops at both ends of
            // the text.
            if (scrollText < -600) scrollText = -600;
            if (scrollText > 0) scrollText = 0;

            if (delayTimer > 0) delayTimer -= Global.moveAmount;
        }

        /// <summary>
        /// Sets the text, colour and timer of the message that Hud.ShowMessage shows after each
        /// menu draw.
        /// </summary>
        public static void ShowMessage(string message, Color color, float timer)
        {
            messageText = message;
            messageTimer = timer;
            messageColor = color;
        }

        /// <summary>
        /// Tex.largeSelector is used as a 360 by 80 image. A frame up to 80 tall and 360 wide
        /// stretches the whole image. A wider one is cut into 30, 300 and 30 pixel columns, keeping
        /// the end columns 30 wide and stretching the middle to cx - 60.
        /// </summary>
        public static void DrawLargeSelector(int x, int y, int cx, int cy, Color color)
        {
            if (cy <= 80)
            {
                if (cx <= 360)
                {
                    Global.spriteBatch.Draw(Tex.largeSelector, new Rectangle(x, y, cx, cy), color);
                    return;
                }

                Global.spriteBatch.Draw(Tex.largeSelector, new Rectangle(x, y, 30, cy), new Rectangle(0, 0, 30, 80), color);
                Global.spriteBatch.Draw(Tex.largeSelector, new Rectangle(x + 30, y, cx - 60, cy), new Rectangle(30, 0, 300, 80), color);
                Global.spriteBatch.Draw(Tex.largeSelector, new Rectangle(x + cx - 30, y, 30, cy), new Rectangle(330, 0, 30, 80), color);
                return;
            }

            // A frame taller than 80 is drawn in nine slices. Source rows 0 to 30, 30 to 50 and 50
            // to 80 are crossed with the three columns, and only the middle row and column
            // stretch. For a 500 by 400 frame, the corners stay 30 by 30 and the 300 by 20 centre
            // fills 440 by 340.
            int i, j;
            int x2, y2;
            int cx2, cy2;
            int sourceX, sourceY;
            int step2x, step2y;

            for (j = 0; j < 3; j++)
            {
                for (i = 0; i < 3; i++)
                {
                    if (i == 0)
                    {
                        x2 = x;
                        cx2 = 30;
                        sourceX = 0;
                        step2x = 30;
                    }
                    else if (i == 1)
                    {
                        x2 = x + 30;
                        cx2 = cx - 60;
                        sourceX = 30;
                        step2x = 300;
                    }
                    else
                    {
                        x2 = x + cx - 30;
                        cx2 = 30;
                        sourceX = 330;
                        step2x = 30;
                    }

                    if (j == 0)
                    {
                        y2 = y;
                        cy2 = 30;
                        sourceY = 0;
                        step2y = 30;
                    }
                    else if (j == 1)
                    {
                        y2 = y + 30;
                        cy2 = cy - 60;
                        sourceY = 30;
                        step2y = 20;
                    }
                    else
                    {
                        y2 = y + cy - 30;
                        cy2 = 30;
                        sourceY = 50;
                        step2y = 30;
                    }

                    Global.spriteBatch.Draw(Tex.largeSelector, new Rectangle(x2, y2, cx2, cy2), new Rectangle(sourceX, sourceY, step2x, step2y), color);
                }
            }
        }

        /// <summary>
        /// Lays out words between left and right, starting a new line when the next word would pass
        /// right. Each line is as tall as a space at this scale. "~N" forces a line break, and
        /// other "~" pairs draw button icons like DrawTextSpecial.
        /// </summary>
        public static void DrawTextWrap(float left, float right, int y, string text, Color color, float scale)
        {
            int i, j;
            float x, y2;
            string t;
            Vector2 v;
            bool wordEnds;
            float step;
            int cx = (int)(40 * scale);
            int cy = (int)(48 * scale);

            j = text.Length;

            t = "";
            wordEnds = false;

            x = left;
            y2 = y;

            v = Global.font1.MeasureString(" ") * scale;

            step = v.Y;

            for (i = 0; i < j; i++)
            {
                if (text[i] == '~')
                {
                    if (text[i + 1] == 'N')
                    {
                        // new line
                        x = left;
                        y2 += step;
                        i++;
                        continue;
                    }

                    // Before drawing an icon, the check for room also counts a period that
                    // directly follows the pair, so the icon wraps together with its full stop.
                    int lookahead = cx;

                    if (text[i + 2] == '.')
                    {
                        lookahead += (int)Global.font1.MeasureString(".").X;
                    }

                    if (x + lookahead > right)
                    {
                        x = left;
                        y2 += step;
                    }

                    if (text[i + 1] == 'A')
                    {
                        Global.spriteBatch.Draw(Tex.buttons, new Rectangle((int)x, (int)y2 + 4, cy, cy), new Rectangle(0, 0, 32, 32), Color.White);
                    }
                    if (text[i + 1] == 'B')
                    {
                        Global.spriteBatch.Draw(Tex.buttons, new Rectangle((int)x, (int)y2 + 4, cy, cy), new Rectangle(32, 0, 32, 32), Color.White);
                    }
                    if (text[i + 1] == 'X')
                    {
                        Global.spriteBatch.Draw(Tex.buttons, new Rectangle((int)x, (int)y2 + 4, cy, cy), new Rectangle(64, 0, 32, 32), Color.White);
                    }
                    if (text[i + 1] == 'Y')
                    {
                        Global.spriteBatch.Draw(Tex.buttons, new Rectangle((int)x, (int)y2 + 4, cy, cy), new Rectangle(96, 0, 32, 32), Color.White);
                    }

                    x += cx;
                    i++;
                    continue;
                }
                else
                {
                    // A space or the last character ends the word collected in t. Other characters
                    // are added to it.
                    if (text[i] == ' ')
                    {
                        wordEnds = true;
                    }
                    else
                    {
                        t = t + text[i];
                    }
                }

                if (i == j - 1) wordEnds = true;

                if (wordEnds)
                {
                    v = Global.font1.MeasureString(t) * scale;

                    if (x + v.X > right)
                    {
                        x = left;
                        y2 += step;
                    }

                    Global.spriteBatch.DrawString(Global.font1, t, new Vector2(x, y2), color, 0, Vector2.Zero, scale, SpriteEffects.None, 0.5f);


                    // Moving the pen by the word plus a space is skipped for an empty word at the
                    // left margin. A space at the start of a line therefore adds no indent.
                    if (!(t == "" && x == left))
                    {
                        t = t + " ";
                        v = Global.font1.MeasureString(t) * scale;
                        x += v.X;
                    }

                    t = "";
                    wordEnds = false;
                }
            }
        }

        public static void DrawStoryText(float left, float right, int top, float bottom, float offset, string text, Color color, float scale)
        {
            int i, j;
            float x, y, y2;
            string t;
            Vector2 v;
            bool wordEnds;
            float step;
            int cx = (int)(40 * scale);
            int cy = (int)(48 * scale);

            j = text.Length;

            t = "";
            wordEnds = false;

            x = left;
            y = top;

            v = Global.font1.MeasureString(" ") * scale;

            step = v.Y * 1.4f;

            for (i = 0; i < j; i++)
            {
                if (text[i] == '~')
                {
                    if (text[i + 1] == 'N')
                    {
                        // new line
                        x = left;
                        y += step;
                        i++;
                        continue;
                    }

                    int lookahead = cx;

                    if (text[i + 2] == '.')
                    {
                        lookahead += (int)Global.font1.MeasureString(".").X;
                    }

                    if (x + lookahead > right)
                    {
                        x = left;
                        y += step;
                    }

                    if (text[i + 1] == 'A')
                    {
                        Global.spriteBatch.Draw(Tex.buttons, new Rectangle((int)x, (int)y + 4, cy, cy), new Rectangle(0, 0, 32, 32), Color.White);
                    }
                    if (text[i + 1] == 'B')
                    {
                        Global.spriteBatch.Draw(Tex.buttons, new Rectangle((int)x, (int)y + 4, cy, cy), new Rectangle(32, 0, 32, 32), Color.White);
                    }
                    if (text[i + 1] == 'X')
                    {
                        Global.spriteBatch.Draw(Tex.buttons, new Rectangle((int)x, (int)y + 4, cy, cy), new Rectangle(64, 0, 32, 32), Color.White);
                    }
                    if (text[i + 1] == 'Y')
                    {
                        Global.spriteBatch.Draw(Tex.buttons, new Rectangle((int)x, (int)y + 4, cy, cy), new Rectangle(96, 0, 32, 32), Color.White);
                    }

                    x += cx;
                    i++;
                    continue;
                }
                else
                {
                    if (text[i] == ' ')
                    {
                        wordEnds = true;
                    }
                    else
                    {
                        t = t + text[i];
                    }
                }

                if (i == j - 1) wordEnds = true;

                if (wordEnds)
                {
                    v = Global.font1.MeasureString(t) * scale;

                    if (x + v.X > right)
                    {
                        x = left;
                        y += step;
                    }

                    // The wrapping position y is never shifted. Only the drawn word moves by
                    // offset, so line breaks stay the same while the text scrolls.
                    y2 = y + offset;

                    if (y2 >= top && y2 <= bottom)
                    {
                        Global.spriteBatch.DrawString(Global.font1, t, new Vector2(x, y2), color, 0, Vector2.Zero, scale, SpriteEffects.None, 0.5f);
                    }

                    if (!(t == "" && x == left))
                    {
                        t = t + " ";
                        v = Global.font1.MeasureString(t) * scale;
                        x += v.X;
                    }

                    t = "";
                    wordEnds = false;
                }
            }
        }
    }
}
