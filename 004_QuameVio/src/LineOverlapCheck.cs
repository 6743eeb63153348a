/*
 * Lists the grid cells a straight line crosses from start to destination, stepping one axis at a
 * time, excluding start and ending on destination.
 */
using System.Collections.Generic;
using UnityEngine;

public static class LineOverlapCheck {
    public static List<int2> GetSquaresInPath(int2 start, int2 destination) {
        int deltaX = destination.x - start.x;
        int deltaY = destination.y - start.y;
        int CountDX = Mathf.Abs(deltaX);
        int CountDY = Mathf.Abs(deltaY);
        int stepX = deltaX <= 0 ? -1 : 1;
        int stepY = deltaY <= 0 ? -1 : 1;

        int2 startX = new int2(start.x, start.y);
        List<int2> squares = new List<int2>();
        int pointX = 0;
        int pointY = 0;
        while(pointX < CountDX || pointY < CountDY) {
            // Takes the axis whose next cell boundary comes first along the line; ties go to y.
            // For (0,0)→(2,1) the cells are (1,0), (1,1), (2,1).
            if((0.5f + pointX) / CountDX < (0.5 + pointY) / CountDY) {
                startX.x += stepX;
                pointX++;
            }
            else {
                startX.y += stepY;
                pointY++;
            }
            squares.Add(new int2(startX.x, startX.y));
        }

        return squares;
    }
}
