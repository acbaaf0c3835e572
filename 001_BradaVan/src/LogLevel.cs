/*
 * Lists the log levels; declaration order runs from None as 0 to Info as 3.
 */
namespace BradaVan;

public enum LogLevel {
    None, Error, Warn, Info
}
