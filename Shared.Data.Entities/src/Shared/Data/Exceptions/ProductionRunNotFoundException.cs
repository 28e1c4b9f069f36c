/*
 * Exception whose constructor takes no arguments and sets one fixed message.
 */
namespace Shared.Data.Exceptions;
public class ProductionRunNotFoundException() : Exception("Produção não encontrada");
