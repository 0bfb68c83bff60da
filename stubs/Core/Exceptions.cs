/*
 * Stand-in for the maker's shared library Core (Core.Exceptions): the error raised when a
 * requested entity does not exist.
 */
namespace Core.Exceptions;

public class NotFoundException : Exception
{
}
