/*
 * Plain record of an animation group's Id, width, height and column count.
 */
using Godot;

namespace PelroVex
{
    public struct AnimGroup
    {
        public string Id { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Columns { get; set; }
    }
}
