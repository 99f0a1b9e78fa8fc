/*
 * Walks screen-space sample points along one connectivity's projected segment, one grid unit
 * apart. The constructor projects the start and, when the length is positive, the end, and works
 * out the step vector and sample count. MoveNext then steps through the indices, rounds each point
 * to the grid and skips points whose rounded position falls outside the pixel rectangle.
 */
using System;
using System.Collections.Generic;
using Script.Supports.Utils;
using Studio.Connectivity;
using Studio.Connectivity.Extension.Connectivity;
using Unity.Mathematics;
using UnityEngine;

namespace Script.Supports
{
    public struct ConnectivityScreenSpacePositionSet : IEnumerator<NativeConnectivitySampleInfo>
    {
        private readonly NativeConnectivityInfo _info;
        private readonly Rect _pixelRect;
        private readonly float4 _screenPosOfStart;
        private readonly float4 _screenPosOfEnd;
        private readonly int _steps;
        private readonly GridType _gridType;
        /// <summary>
        /// Offset between neighbouring samples, one grid unit long in xy; z and w are interpolated
        /// by the same factor.
        /// </summary>
        private readonly float4 _increment;
        private int _index;

        private NativeConnectivitySampleInfo _current;
        public NativeConnectivitySampleInfo Current
        {
            get
            {
                // Throws when the held sample's connectivity is invalid; the constructor and Reset
                // both store a default sample.
                if (!_current.Connectivity.IsValid)
                {
                    throw new InvalidOperationException();
                }

                return _current;
            }
        }
        object System.Collections.IEnumerator.Current => _current;

        public ConnectivityScreenSpacePositionSet(in NativeConnectivityInfo info, in ProjectionInfo projectionInfo, GridType gridType)
        {
            _info = info;
            _pixelRect = projectionInfo.PixelRect;
            _screenPosOfStart = projectionInfo.Project(info.WorldPos);

            if (info.Length > 0)
            {
                _screenPosOfEnd = projectionInfo.Project(info.EndWorldPos);
                var distance = math.distance(_screenPosOfStart.xy, _screenPosOfEnd.xy);

                int unitGrid = gridType.UnitValueXZ();
                // Example: start (0,0), end (100,0) and grid unit 8 give distance 100, increment
                // (8,0) and steps max(2, ceil(12.5)) = 13, so index 11 lands at 88 and index 12 at
                // the exact end.
                _increment = unitGrid * (_screenPosOfEnd - _screenPosOfStart) / distance;
                _steps = math.max(2, (int)math.ceil(distance / unitGrid));
            }
            else
            {
                _screenPosOfEnd = _screenPosOfStart;
                _increment = float4.zero;
                _steps = 1;
            }
            _gridType = gridType;
            _index = -1;
            _current = default;
        }
        /// <summary>
        /// Returning this from a struct hands foreach a copy, so enumerating leaves this instance's
        /// index unchanged.
        /// </summary>
        public ConnectivityScreenSpacePositionSet GetEnumerator()
        {
            return this;
        }

        public bool MoveNext()
        {
            float4 screenPos;
            int2 screenPosRounded;
            do
            {
                _index++;

                if (_index >= _steps)
                {
                    return false;
                }

                // The first and last indices use the projected ends directly, so rounding error in
                // the increment cannot shift the end point.
                screenPos = _index == 0
                    ? _screenPosOfStart
                    : _index == _steps - 1
                        ? _screenPosOfEnd
                        : _screenPosOfStart + _increment * _index;
                // A point whose rounded position lies outside the pixel rectangle makes the loop
                // try the next index, so false is returned only once every remaining index is used
                // up.
                screenPosRounded = new int2(_gridType.RoundToGridUnit(screenPos.x), _gridType.RoundToGridUnit(screenPos.y));
            } while (!_pixelRect.Contains((Vector2)(float2)screenPosRounded));

            _current = new NativeConnectivitySampleInfo(_info)
            {
                ScreenPosition = screenPos,
                ScreenPositionRounded = screenPosRounded
            };
            return true;
        }

        public void Reset()
        {
            _index = -1;
            _current = default;
        }

        public void Dispose()
        {
        }
    }
}
