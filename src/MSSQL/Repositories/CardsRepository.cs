/*
 * Loads and updates staff payment cards, where IsDeleted marks a card inactive, and finds the
 * latest card mask since a period start.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.MSSQL.Models;

namespace telmeRex.MSSQL.Repositories;

public class CardsRepository(CoreDbContext context)
{
    private readonly CoreDbContext _context = context;

    public Card GetActiveCard(int staffId)
    {
        // If the staff member has several active cards, which one is returned is not fixed because
        // no ordering is applied.
        return _context.Cards.FirstOrDefault(c => c.StaffId == staffId && !c.IsDeleted);
    }

    public Task<bool> HasActiveCard(int staffId)
    {
        return _context.Cards.AnyAsync(c => c.StaffId == staffId && !c.IsDeleted);
    }

    public Task<Card> GetCardAsync(long cardId, bool onlyActive)
    {
        return _context.Cards.FirstOrDefaultAsync(c => c.Id == cardId && (!onlyActive || !c.IsDeleted));
    }

    public async Task UpdateCardAsync(Card card, User user, long cardId)
    {
        // When no card is passed, a new one with the given id is added; either way it is assigned
        // to the user's staff member and reactivated.
        if (card == null)
        {
            card = new Card { Id = cardId };
            _context.Cards.Add(card);
        }

        card.StaffId = user.StaffId;
        card.IsDeleted = false;
        await _context.SaveChangesAsync();
    }

    public CardMask GetMasksAfterNewPeriodOrBalanceChange(Staff staff, DateTime periodStart)
    {
        // Returns the most recent mask dated at or after periodStart, or null when there is none.
        return _context.CardMasks
            .Include(m => m.Transaction)
            .Include(m => m.UncommitedTransaction)
            .Where(m => m.StaffId == staff.Id && m.DateTimeUtc >= periodStart)
            .OrderByDescending(m => m.DateTimeUtc)
            .FirstOrDefault();
    }
}
