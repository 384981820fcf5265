using WellaNor.States;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using TrafficTrouble.Core;

namespace TrafficTrouble.States
{
	/// <summary>
	/// Play screen. It draws the level's cars, lets the player drag a car along its row or column,
	/// and counts moves from History. Reset, and leaving after moves were made, go through a
	/// confirmation dialog first.
	/// </summary>
	public class GameState : State
	{
		// Visual representation of the grid that a player would see while playing this game
		public Grid Level { get; set; }
		// Cached pointer to the car currently being dragged by the player (NULL if no active car drag).
		private Car CarDragged = null;
		// Cached offset between mouse location and CarDragged.TopLeft when dragging begins. Used to keep car the same same distance from the mouse during
		// forward and backward drags.
		private Vector2 CarDragOffset;
		// Cached car move to be logged in the History if CarDragged moved any distance.
		private HistoryItem CarDragMove;
		// Location of currently dragged car.
		private Vector2 DraggedCarLoc;
		// Pixels (both w/h) per grid square on screen.
		private int GridSquareSize { get; set; }
		// Pixel location (relative to Game.Height, Game.Width) of the top left corner of grid.
		private Vector2 GridTopLeft { get; set; }
		// Pixel location on screen of the last touch position of the player.
		private Vector2 touchPos;
		// Last TouchCollection retrieved from Touch.Touches.
		private TouchCollection touchCollection;
		// Buttons that can be pressed by the player during the game
		IconButton MenuButton, UndoButton, HintButton, BackButton, ResetButton;
		TextButton NumMovesButton;
		/// <summary>
		/// A new vector is built on every read. It is the gap between the buttons and the screen
		/// edges.
		/// </summary>
		private static Vector2 ButtonMargin { get { return new Vector2(10, 10); } }
		private enum Button { Undo, Reset, Hint, Back, Menu, None }

		// Flag for debugging location of touches on the grid.
		// Debug mode toggles when player presses upper left hand corner of screen.
		bool debugging = false;

		// Cached pointer for what button was just pressed (if any) between TouchLocationState.Pressed events and the following event.
		Button buttonPressed = Button.None;

		public GameState() : base(typeof(GameState))
		{
			CarDragged = null;
			// History is reset here as well as on leaving, so a new GameState counts no moves.
			History.Reset();
			InitButtons();
		}
		/// <summary>
		/// Undo and Hint take the top corners, with Reset centred in the gap between them. Back and
		/// Menu take the bottom corners, with the move counter centred between them. All positions
		/// depend on Game.Width and Game.Height.
		/// </summary>
		private void InitButtons()
		{
			UndoButton = new IconButton("<-", "Undo", true);
			ResetButton = new IconButton("R", "Reset", true);
			HintButton = new IconButton("->", "Hint", true);
			BackButton = new IconButton("^", "Back", false);
			MenuButton = new IconButton("M", "Menu", false);
			NumMovesButton = new TextButton("Moves: 00");
			UndoButton.Location = ButtonMargin;
			HintButton.Location = new Vector2(Game.Width - ButtonMargin.X - HintButton.Size.X, ButtonMargin.Y);
			float gap = HintButton.Location.X - (UndoButton.Location.X + UndoButton.Size.X);
			// Centred in the gap: a 300-pixel gap and a 60-pixel button put Reset 120 pixels past
			// Undo's right edge.
			ResetButton.Location = new Vector2(UndoButton.Location.X + UndoButton.Size.X + (gap - ResetButton.Size.X) / 2, ButtonMargin.Y);
			BackButton.Location = new Vector2(ButtonMargin.X, (Game.Height - ButtonMargin.Y) - BackButton.Size.Y);
			MenuButton.Location = new Vector2(Game.Width - ButtonMargin.X - MenuButton.Size.X, (Game.Height - ButtonMargin.Y) - MenuButton.Size.Y);
			float gap2 = MenuButton.Location.X - (BackButton.Location.X + BackButton.Size.X);
			NumMovesButton.Location = new Vector2(
				BackButton.Location.X + BackButton.Size.X + (gap2 - NumMovesButton.Size.X) / 2,
				(Game.Height - ButtonMargin.Y) - NumMovesButton.Size.Y);
		}

		protected override void LoadContent()
		{
			// Car textures are 2-indexed. Due to the way drawing has been implemented, positive non-one indexes imply simple AI cars,
			// while negative non-one indexes imply the player's car.
			LoadTexture("Game/Car_2", 2);
			LoadTexture("Game/Car_Player_2", -2);
			// Used in debugging mode.
			LoadContent<SpriteFont>("MainMenu/MenuFont", true);
		}

		/// <summary>
		/// Called when player switches to this state from another state.
		/// </summary>
		/// <param name="prevStateID">State object type of the state that the player just switched here from</param>
		/// <param name="data">Parameters, if any.</param>
		protected override void GetSwitchedTo(object prevStateID, object[] data)
		{
			// Loading a new level to play from LevelSelection or Loading state.
			if (prevStateID is Type && ((Type)prevStateID == typeof(LevelSelectionState) || (Type)prevStateID == typeof(LoadingState)))
			{
				// data[0] is either a Grid object, or the difficulty, in which case data[1] will be the number.
				if (data[0] is Grid)
					Level = (Grid)data[0];
				else
					Level = Grid.FromFile((LevelDifficulty)data[0], (int)data[1]);
				UpdateNumMovesButton();
				// Squares fill the screen width, and the grid is centred vertically. A 480-wide
				// screen and a 6x6 level give 80-pixel squares, and a height of 800 leaves 160
				// pixels above and below.
				GridSquareSize = Game.Width / Level.Size;
				GridTopLeft = new Vector2(0, (Game.Height - (Level.Size * GridSquareSize)) / 2);
			}
			// Being sent here by the dialog state that asks whether the player really meant to reset the level or leave it.
			else if (prevStateID is Game.Dialog)
			{
				if ((Game.Dialog)prevStateID == Game.Dialog.Reset)
				{
					// The dialog's first button, index 0, is the confirming answer. Any other
					// index leaves everything as it was.
					bool yesIsZero = (int)data[0] == 0;
					if (yesIsZero)
						RestartLevel();
				}
				else if ((Game.Dialog)prevStateID == Game.Dialog.BackToMenu)
				{
					bool yesIsZero = (int)data[0] == 0;
					if (yesIsZero)
						SwitchToMenu(typeof(MainMenuState));
				}
				else if ((Game.Dialog)prevStateID == Game.Dialog.BackToLevelSelection)
				{
					bool yesIsZero = (int)data[0] == 0;
					if (yesIsZero)
						SwitchToMenu(typeof(LevelSelectionState));
				}
			}
		}
		protected override void Update(double gameTime)
		{
			// Kept for Draw, which shows the debug text only while a touch exists.
			touchCollection = Touch.Touches;
			foreach (TouchLocation t in touchCollection)
			{
				touchPos = t.Position;
				// A press in the top-left half square toggles the debug overlay. The same press is
				// still handled as a button press or a car grab below.
				if(t.State == TouchLocationState.Pressed && touchPos.X < GridSquareSize / 2 && touchPos.Y < GridSquareSize / 2)
					debugging = !debugging;
				// Button handling runs for every touch, even one that also grabs or drags a car.
				checkButtonPresses(t);
				if (CarDragged == null)
				{
					checkStartCarDrag(t);
				}
				else
				{
					// While a car is held, only Moved and Released act on it. Another press is
					// ignored until release.
					if (t.State == TouchLocationState.Released)
						releaseCar();
					else if (t.State == TouchLocationState.Moved)
						slideCar(t);
				}
			}
			base.Update(gameTime);
		}
		/// <summary>
		/// Checks whether the player has pressed a button on the game play screen, like the reset button or undo button.
		/// </summary>
		private void checkButtonPresses(TouchLocation touch)
		{
			Button buttonTouched = getTouchedButton(touch);
			if (touch.State == TouchLocationState.Pressed)
			{
				// A press on no button stores Button.None, which clears every highlight.
				buttonPressed = buttonTouched;
				setButtonsPressed(buttonPressed, true);
			}
			else if (touch.State == TouchLocationState.Moved && buttonTouched != buttonPressed)
			{
				buttonPressed = Button.None;
				setButtonsPressed(Button.None, true);
			}
			else if (touch.State == TouchLocationState.Released)
			{
				// A release counts only when it ends on the button that was pressed. Either way,
				// the press is cleared below.
				if (buttonPressed == buttonTouched && buttonPressed != Button.None)
				{
					switch (buttonTouched)
					{
						case Button.Undo:
							UndoMove();
							break;
						case Button.Reset:
							SwitchToState(Game.Dialog.Reset, this);
							break;
						case Button.Hint:
							// A hint is applied at once by setting the car's coordinates. It is
							// then recorded like a player move, so Undo can reverse it.
							HistoryItem? hint = Level.GetHint();
							if (hint != null)
							{
								hint.Value.Car.GridCoords = hint.Value.End;
								History.AddMove(hint.Value);
								UpdateNumMovesButton();
							}
							break;
						case Button.Back:
							// With no moves made there is nothing to lose, so the confirmation
							// dialog is skipped.
							if (History.Length > 0)
								SwitchToState(Game.Dialog.BackToLevelSelection, this);
							else
								SwitchToMenu(typeof(LevelSelectionState));
							break;
						case Button.Menu:
							if (History.Length > 0)
								SwitchToState(Game.Dialog.BackToMenu, this);
							else
								SwitchToMenu(typeof(MainMenuState));
							break;
						default:
							// Reached only by a Button value with no case above. Button.None never
							// gets here because of the check before the switch.
							throw new Exception("Forgot a button in TrafficTrouble.Core.GameState.checkButtonPresses(TouchLocation).");
					}
				}
				buttonPressed = Button.None;
				setButtonsPressed(Button.None, true);
			}
		}
		/// <summary>
		/// Gets which button (if any) was touched in the current TouchLocation.
		/// </summary>
		private Button getTouchedButton(TouchLocation touch)
		{
			Button buttonTouched = Button.None;
			if (UndoButton.ContainsLocation(touch.Position))
				buttonTouched = Button.Undo;
			else if (ResetButton.ContainsLocation(touch.Position))
				buttonTouched = Button.Reset;
			else if (HintButton.ContainsLocation(touch.Position))
				buttonTouched = Button.Hint;
			else if (BackButton.ContainsLocation(touch.Position))
				buttonTouched = Button.Back;
			else if (MenuButton.ContainsLocation(touch.Position))
				buttonTouched = Button.Menu;
			return buttonTouched;
		}
		/// <summary>
		/// Sets a specific button as Y/N pressed and optionally set all others as false.
		/// </summary>
		private void setButtonsPressed(Button buttonTouched, bool resetOthers)
		{
			// && binds tighter than ||. A button ends up pressed only if it is the one given, or
			// if resetOthers is false and it already was.
			UndoButton.IsPressed = buttonTouched == Button.Undo || !resetOthers && UndoButton.IsPressed;
			ResetButton.IsPressed = buttonTouched == Button.Reset || !resetOthers && ResetButton.IsPressed;
			HintButton.IsPressed = buttonTouched == Button.Hint || !resetOthers && HintButton.IsPressed;
			BackButton.IsPressed = buttonTouched == Button.Back || !resetOthers && BackButton.IsPressed;
			MenuButton.IsPressed = buttonTouched == Button.Menu || !resetOthers && MenuButton.IsPressed;
		}
		private void checkStartCarDrag(TouchLocation touch)
		{
			// Moving from no active car drag to an active car drag.
			if (touch.State == TouchLocationState.Pressed)
			{
				// Determine whether there's a car to be drag in the TouchLocation.
				Point gridSquare = GetGridCoords(touch.Position);
				Car grabbedCar = Level.GetCarAt(gridSquare.X, gridSquare.Y);
				if (grabbedCar != null)
				{
					CarDragged = grabbedCar;
					// Set offset between finger and car drag.
					CarDragOffset = touch.Position - new Vector2(CarDragged.X, CarDragged.Y) * GridSquareSize - GridTopLeft;
					// End is set in releaseCar before the move is recorded.
					CarDragMove = new HistoryItem(CarDragged, CarDragged.GridCoords, Point.Zero);
					// The drawn position starts on the car's square, so a press without movement
					// draws the car where it was.
					DraggedCarLoc = GetGridSquareTopLeft(grabbedCar.GridCoords);
				}
			}
		}
		private void releaseCar()
		{
			// Probably cheesy, but I like that when you drag and release it snaps back to the closest grid square. Yay!
			float value = CarDragged.Horizontal ? DraggedCarLoc.X : DraggedCarLoc.Y;
			value -= CarDragged.Horizontal ? GridTopLeft.X : GridTopLeft.Y;
			value /= GridSquareSize;
			int closestGridSquare = (int)Math.Round(value);
			// Only the coordinate along the car's axis changes.
			CarDragMove.End = CarDragged.Horizontal ? new Point(closestGridSquare, CarDragged.GridCoords.Y) : new Point(CarDragged.GridCoords.X, closestGridSquare);
			CarDragged.GridCoords = CarDragMove.End;
			// A drag that ends on its start square adds no history entry and leaves the count
			// alone.
			if (CarDragMove.Start != CarDragMove.End)
			{
				History.AddMove(CarDragMove);
				UpdateNumMovesButton();
			}
			CarDragged = null;
		}
		private void slideCar(TouchLocation touch)
		{
			// Gives the square under the car's top-left corner, not under the finger, because the
			// grab offset is taken off first.
			Point point = GetGridCoordsFromClick(touch.Position);
			// The car will only move to the closest valid grid square.
			CarDragged.MoveAsFarAsAllowed(CarDragged.Horizontal ? point.X : point.Y);
			// Continuous car slide over empty squares
			continuousSlideCar(touch);
		}
		/// <summary>
		/// Slides CarDragged to the touch position given, limited to the empty squares around it in its row or column.
		/// </summary>
		/// <param name="touch">Finger touch.</param>
		private void continuousSlideCar(TouchLocation touch)
		{
			if (CarDragged.Horizontal)
			{
				Tuple<int, int> extents = Level.GetEmptyExtentsInRow(CarDragged);
				// Pixel limits relative to the grid. Item2 is treated as the last square the car's
				// far end may reach, so Length-1 is taken off to find where its top-left may go.
				// Extents 1 to 4 for a length-2 car with 80-pixel squares allow 80 to 240.
				Tuple<float, float> extentsLimit = new Tuple<float,float>(extents.Item1 * GridSquareSize, (extents.Item2 - (CarDragged.Length-1)) * GridSquareSize);
				// Finger position minus the grab offset, in pixels from the grid's corner.
				float x = touch.Position.X - CarDragOffset.X - GridTopLeft.X;
				if (x < extentsLimit.Item1)
					x = extentsLimit.Item1;
				if (x > extentsLimit.Item2)
					x = extentsLimit.Item2;
				// Only the axis coordinate follows the finger; the car stays on its row.
				DraggedCarLoc = new Vector2(x, CarDragged.Y * GridSquareSize) + GridTopLeft;
			}
			else
			{
				Tuple<int, int> extents = Level.GetEmptyExtentsInColumn(CarDragged);
				Tuple<float, float> extentsLimit = new Tuple<float, float>(extents.Item1 * GridSquareSize, (extents.Item2 - (CarDragged.Length - 1)) * GridSquareSize);
				float y = touch.Position.Y - CarDragOffset.Y - GridTopLeft.Y;
				if (y < extentsLimit.Item1)
					y = extentsLimit.Item1;
				if (y > extentsLimit.Item2)
					y = extentsLimit.Item2;
				DraggedCarLoc = new Vector2(CarDragged.X * GridSquareSize, y) + GridTopLeft;
			}
		}
		/// <summary>
		/// Called when the player confirms they meant to restart this level.
		/// </summary>
		private void RestartLevel()
		{
			CarDragged = null;
			// Reloading from the file by difficulty and number drops every car position, so
			// History is reset along with it.
			Level = Grid.FromFile(Level.Difficulty + "/" + Level.Difficulty + Level.Number);
			History.Reset();
			NumMovesButton.Text = "Moves: 00";
		}
		private void UndoMove()
		{
			if (!History.HasHistory)
				return;
			HistoryItem move = History.GetLastMove();
			// The car must still be where the last move left it. Any other position stops the undo
			// with an exception.
			if (move.End != move.Car.GridCoords)
				throw new Exception("WTF? (TrafficTrouble.States.GameState.UndoMove()).");
			move.Car.GridCoords = move.Start;
			UpdateNumMovesButton();
		}
		/// <summary>
		/// Shows the number of moves in History on its button.
		/// </summary>
		private void UpdateNumMovesButton()
		{
			// Pads to two digits: 7 shows as "Moves: 07", while 10 and up show as they are.
			NumMovesButton.Text = "Moves: " + (History.Length < 10 ? "0" : "") + History.Length;
		}
		/// <summary>
		/// Switches back to menu (or level selection), wiping History clean.
		/// </summary>
		private void SwitchToMenu(Type menuStateID)
		{
			// Level is cleared, so the next entry to this state has to load one.
			Level = null;
			CarDragged = null;
			History.Reset();
			SwitchToState(menuStateID);
		}
		protected override void Draw(SpriteBatch g)
		{
			// The grid overlay is drawn before the cars, so it lies under them.
			if (debugging)
				DrawGrid(g);
			DrawCars(g);
			DrawButtons(g);
			if (debugging)
			{
				Point gridCoords = GetGridCoords(touchPos);
				// Text is shown only for a touch inside the grid; other coordinates are not looked
				// up on the level.
				if (touchCollection.Count > 0 && gridCoords.X >= 0 && gridCoords.Y >= 0 && gridCoords.X < Level.Size && gridCoords.Y < Level.Size)
					g.DrawString(GetContent<SpriteFont>(true), "(" + gridCoords.X + "," + gridCoords.Y + "):" + (Level.IsEmpty(gridCoords.X, gridCoords.Y) ? "Empty" : "[" + Level.GetCarAt(gridCoords.X, gridCoords.Y).ToString() + "]"), touchPos, Color.White * 0.5f);
			}
		}
		/// <summary>
		/// Unregular drawing method, only for use by DialogState while displaying this state as background to dialog
		/// </summary>
		public void Draw(SpriteBatch g, DialogState theOnlyStateThatShouldCallThisMethod)
		{
			// The DialogState parameter only limits who calls this; it is not used.
			Draw(g);
		}
		/// <summary>
		/// Debug method for drawing the grid that cars move on an a (semi-)transparent overlay so that we can see exactly where touches are registering to click/drag.
		/// </summary>
		private void DrawGrid(SpriteBatch g)
		{
			Texture2D one_x_one = new Texture2D(Game.TrafficTroubleGame.GraphicsDevice, 1, 1);
			one_x_one.SetData(new Color[] { new Color(255, 255, 255, 127) });
			for (int x = 0; x <= Level.Size; x++)
				g.Draw(one_x_one, new Rectangle((int)GridTopLeft.X + x * GridSquareSize, (int)GridTopLeft.Y, 1, Level.Size * GridSquareSize), Color.White);
			g.Draw(one_x_one, new Rectangle((int)GridTopLeft.X + Level.Size * GridSquareSize - 1, (int)GridTopLeft.Y, 1, Level.Size * GridSquareSize), Color.White);
			for (int y = 0; y <= Level.Size; y++)
				g.Draw(one_x_one, new Rectangle((int)GridTopLeft.X, (int)GridTopLeft.Y + y * GridSquareSize, Level.Size * GridSquareSize, 1), Color.White);
		}
		private void DrawCars(SpriteBatch g)
		{
			foreach (Car c in Level.Cars)
			{
				// Texture keys are 2 for other cars and -2 for the player's car, matching
				// LoadContent.
				Texture2D carTex = GetTexture(2 * (c.PlayerCar ? -1 : 1));
				Vector2 carLoc = GetGridSquareTopLeft(c.GridCoords);
				if (c == CarDragged)
					carLoc = DraggedCarLoc;
				// Vertical cars use the same texture and rectangle, rotated a quarter turn around
				// an origin at the texture's bottom-left corner.
				if (c.Horizontal)
					g.Draw(carTex, new Rectangle((int)carLoc.X, (int)carLoc.Y, c.Length * GridSquareSize, GridSquareSize), Color.White);
				else
					g.Draw(carTex, new Rectangle((int)carLoc.X, (int)carLoc.Y, c.Length * GridSquareSize, GridSquareSize), null, Color.White, MathHelper.PiOver2, new Vector2(0, carTex.Height), SpriteEffects.None, 0.0f);
			}
		}
		private void DrawButtons(SpriteBatch g)
		{
			UndoButton.Draw(g);
			ResetButton.Draw(g);
			HintButton.Draw(g);
			ResetButton.Draw(g);
			BackButton.Draw(g);
			NumMovesButton.Draw(g);
			MenuButton.Draw(g);
		}

		#region Helper methods
		/// <summary>
		/// Gets the grid coordinates of the square on the current level that contains the given screen location.
		/// </summary>
		private Point GetGridCoords(Vector2 location)
		{
			Vector2 loc = location - GridTopLeft;
			// The cast truncates toward zero, so points up to one square left of or above the grid
			// also map to 0. For example, -30 / 80 gives 0.
			return new Point((int)(loc.X / GridSquareSize), (int)(loc.Y / GridSquareSize));
		}
		/// <summary>
		/// Gets the grid coordinates of the square on the current level at the offset location of the car during its drag.
		/// </summary>
		private Point GetGridCoordsFromClick(Vector2 click)
		{
			return GetGridCoords(click - CarDragOffset);
		}
		/// <summary>
		/// Returns the screen location of the top left corner of the given grid square.
		/// </summary>
		private Vector2 GetGridSquareTopLeft(Point gridCoords)
		{
			return new Vector2(GridTopLeft.X + gridCoords.X * GridSquareSize, GridTopLeft.Y + gridCoords.Y * GridSquareSize);
		}
		#endregion
		#region Game - Level Implementation methods
		public Texture2D GetCarTexture(int carTex, bool playerCar)
		{
			// A negative key selects the player's texture, as set up in LoadContent.
			return GetTexture(carTex * (playerCar ? -1 : 1));
		}
		#endregion
	}
}
