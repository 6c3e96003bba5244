/*
 * Draws the explored maze as a small rotated texture with one pixel per tile. Init stores the
 * manager, maze and map controller and reveals units on tiles already marked in ActiveGrid. Create
 * must follow Init to build the texture, lay out the rectangle and paint once. Each Refresh marks
 * newly seen tiles as explored, reveals their units and repaints every pixel; OnGUI draws the
 * result turned with the camera.
 */
using OBTANEX.Explore;
using OBTANEX.Screens;
using OBTANEX.Lib;
using System.Collections.Generic;
using UnityEngine;

namespace OBTANEX.DGraphics
{
    public class MiniMap
    {
        /// <summary>
        /// Screen pixels per tile before screen scaling; it also divides the size to give the
        /// top-left margin.
        /// </summary>
        const float _ZOOM = 4;

        private Vector2 _RotatePosition;

        private Rect _Rect;
        private int _Width;
        private int _Height;
        private Texture2D _Texture;

        Color _COLOR_MOVE = new Color(0.3f, 0.3f, 1f, 0.9f);
        /// <summary>
        /// Zero alpha, so blocked and unexplored tiles draw nothing.
        /// </summary>
        Color _COLOR_WALL = new Color(0f, 0f, 0f, 0f);
        Color _COLOR_PLAYER = new Color(0f, 1f, 0f, 1f);
        Color _COLOR_ENEMY = new Color(1f, 0f, 1f, 1f);
        Color _COLOR_ITEM = new Color(1f, 1f, 0f, 1f);
        Color _COLOR_TRAP1 = new Color(0.8f, 0.3f, 0f, 1f);
        Color _COLOR_TRAP2 = new Color(0.8f, 0.5f, 0f, 1f);
        Color _COLOR_DOWN_STAIRS = new Color(1f, 1f, 1f, 1f);

        GameManager __GM;
        Explore.Maze.MazeElement _Maze;
        bool _IsVisible;
        private MapController _MapController;

        public MiniMap()
        {
            _IsVisible = true;
        }

        public GameManager _GM { set { __GM = value; } get { return __GM; } }
				
        public void Init( GameManager gameManager, Explore.Maze.MazeElement maze, MapController map_controller)
        {
            _GM = gameManager;
            _Maze = maze;
            _Width = _Maze.Width;
            _Height = _Maze.Height;
			_MapController = map_controller;
			
			List<DPoint> poss = new List<DPoint>();
			for ( int i1 = 0; i1 < _Height; i1++) {
				for ( int i2 = 0; i2 < _Width; i2++) {
					// ActiveGrid is indexed [row, column], so the DPoint gets (column, row), which
					// is (x, y).
					if ( _Maze.ActiveGrid[ i1, i2]) poss.Add(new DPoint(i2,i1));
				}
			}
			List<DisplayObject> units = _GM.dm.getUnitList(poss,_GM.dm.player,AG04Lib.Target.both );
			if ( units != null ) {
				for (int i =0; i < units.Count; i++ ) {
					DisplayObject dO = units[i];
					GameScreen.Singleton.DisplayObjects.SetVisible(dO,true);
				}
			}
        }

        public void Create()
        {
            _Width = _Maze.Width;
            _Height = _Maze.Height;

            if (_Texture != null)
            {
                GameObject.Destroy(_Texture);
            }

            // Texture pixel (x, y) is tile (x, y). Texture2D rows start at the bottom, so maze row
            // 0 is drawn at the bottom of the rectangle, and point filtering keeps each tile a
            // sharp square.
            _Texture = new Texture2D(_Width, _Height);
            _Texture.filterMode = FilterMode.Point;

            Resize();
            Refresh(_GM.dm.player.pos);
        }

        public void Resize()
        {
            // Both sides use ScreenScaleX, and the corner is pushed in by a quarter of the size.
            // For a 20 by 20 maze at scale 1 the rectangle is 80 by 80 at (20, 20 + 60 *
            // ScreenScaleY), and OnGUI turns around its center.
            _Rect = new Rect(0, 0, _Width * _ZOOM * DGUI.DScreen.ScreenScaleX, _Height * _ZOOM * DGUI.DScreen.ScreenScaleX);
            _Rect.x = _Rect.width / _ZOOM;
            _Rect.y = _Rect.height / _ZOOM+60f*DGUI.DScreen.ScreenScaleY;
            _RotatePosition = new Vector2(_Rect.x + _Rect.width / 2, _Rect.y + _Rect.height / 2);
        }

        public void Refresh(DPoint player_pos)
        {
            int player_room = _Maze.GetRoomID(player_pos.X, player_pos.Y);
			// Tiles reported here are written into ActiveGrid, so exploration accumulates across
			// calls.
			List<DPoint> poss = _MapController.Show(player_pos.X, player_pos.Y);
			if ( poss.Count != 0 ) {
				for ( int i = 0; i < poss.Count; i++) {
					DPoint p = poss[i];
					_Maze.ActiveGrid[p.Y, p.X] = true;
				}
				List<DisplayObject> units = _GM.dm.getUnitList(poss,_GM.dm.player,AG04Lib.Target.both );
				if ( units != null ) {
					for (int i =0; i < units.Count; i++ ) {
						DisplayObject dO = units[i];
						GameScreen.Singleton.DisplayObjects.SetVisible(dO,true);
					}
				}
			}
			else {
				// When the controller reports nothing, units on the player tile and its four
				// orthogonal neighbours are still revealed, but those tiles are not marked
				// explored.
				List<DPoint> poss2 = new List<DPoint>();
				poss2.Add(new DPoint(player_pos.X,player_pos.Y));
				poss2.Add(new DPoint(player_pos.X-1,player_pos.Y));
				poss2.Add(new DPoint(player_pos.X+1,player_pos.Y));
				poss2.Add(new DPoint(player_pos.X,player_pos.Y-1));
				poss2.Add(new DPoint(player_pos.X,player_pos.Y+1));
				List<DisplayObject> units2 = _GM.dm.getUnitList(poss2,_GM.dm.player,AG04Lib.Target.both );
				if ( units2 != null ) {
					for (int i =0; i < units2.Count; i++ ) {
						DisplayObject dO = units2[i];
						GameScreen.Singleton.DisplayObjects.SetVisible(dO,true);
					}
				}
			}

            for (int y = 0; y < _Height; y++)
            {
                for (int x = 0; x < _Width; x++)
                {
                    if (_Maze.ActiveGrid[y, x])
                    {

						// The first match wins: enemy, the two trap kinds, item, stairs (bit 128
						// of MapData), a blocked tile when bit 1 is clear, and otherwise a
						// passable tile.
						bool[] result = _GM.dm.getExistUnit(new DPoint(x, y));
						if(result[0])
						{
							//敵
							_Texture.SetPixel(x, y, _COLOR_ENEMY);
						}
						else if(result[1])
						{
							//トラップ1
							_Texture.SetPixel(x, y, _COLOR_TRAP1);
						}
						else if(result[2])
						{
							//トラップ2
							_Texture.SetPixel(x, y, _COLOR_TRAP2);
						}
						else if(result[3])
						{
							//アイテム
							_Texture.SetPixel(x, y, _COLOR_ITEM);
						}
                        else if ((_Maze.MapData[y, x] & 128) == 128)
                        {
                            //下り階段
                            _Texture.SetPixel(x, y, _COLOR_DOWN_STAIRS);
                        }
                        else if ((_Maze.MapData[y, x] & 1) != 1)
                        {
                            //押せない
                            _Texture.SetPixel(x, y, _COLOR_WALL);
                        }
                        else
                        {
                            //通過路
                            _Texture.SetPixel(x, y, _COLOR_MOVE);
                        }
                    }
                    else
                    {
                        _Texture.SetPixel(x, y, _COLOR_WALL);//よく分からない所も通れない事にする
                    }
                }
            }
            // Drawn after the loop so the player pixel overrides whatever the tile was painted.
            // Apply uploads all SetPixel changes.
            _Texture.SetPixel(player_pos.X, player_pos.Y, _COLOR_PLAYER);
            _Texture.Apply();
        }

        public void OnGUI()
        {
            if (!_IsVisible) return;
            
            // The GUI matrix is turned around the rectangle center by the camera's Y angle plus
            // 180, then turned back so later GUI drawing is not rotated.
            float angle = -(DCamera.Rotation.y+180);
            GUIUtility.RotateAroundPivot(angle, _RotatePosition);
            GUI.DrawTexture(_Rect, _Texture);
            GUIUtility.RotateAroundPivot(-angle, _RotatePosition);
        }

        public void SetVisible(bool flag)
        {
            _IsVisible = flag;
        }

        /// <summary>
        /// True for an in-bounds tile that is explored or is one of the eight tiles around the
        /// player; the player's own tile counts only if explored. With the player at (5, 5), an
        /// unexplored (6, 4) is true through the X - 1, Y + 1 check.
        /// </summary>
        public bool IsActive(DPoint pos)
        {
            if (pos.X < 0 || pos.Y < 0 || pos.X >= _Width || pos.Y >= _Height) return false;
            if (_Maze.ActiveGrid[pos.Y, pos.X]) return true;
            if (pos.X + 1 == _GM.dm.player.pos.X && pos.Y == _GM.dm.player.pos.Y) return true;
            if (pos.X - 1 == _GM.dm.player.pos.X && pos.Y == _GM.dm.player.pos.Y) return true;
            if (pos.X == _GM.dm.player.pos.X && pos.Y + 1 == _GM.dm.player.pos.Y) return true;
            if (pos.X == _GM.dm.player.pos.X && pos.Y - 1 == _GM.dm.player.pos.Y) return true;
            if (pos.X + 1 == _GM.dm.player.pos.X && pos.Y + 1 == _GM.dm.player.pos.Y) return true;
            if (pos.X + 1 == _GM.dm.player.pos.X && pos.Y - 1 == _GM.dm.player.pos.Y) return true;
            if (pos.X - 1 == _GM.dm.player.pos.X && pos.Y - 1 == _GM.dm.player.pos.Y) return true;
            if (pos.X - 1 == _GM.dm.player.pos.X && pos.Y + 1 == _GM.dm.player.pos.Y) return true;
            return false;
        }

        public void UnLoad()
        {
            // With the size at zero, IsActive returns false for every position until Create reads
            // the maze size again.
            _Width = 0;
            _Height = 0;
            if (_Texture != null)
            {
                GameObject.Destroy(_Texture);
            }
            _Texture = null;
        }

        public void Dispose()
        {
            _Texture = null;
            __GM = null;
            _Maze = null;
			_MapController = null;
        }
    }
}
